/* Stand-in for Windows' kernel32 (libkernel32.so): GetModuleHandle only, which PCO_Crypt_Lib
 * calls. Mono maps kernel32's memory functions to its own built-ins. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <link.h>
#include <string.h>
#include <stdio.h>

struct search {
    char file[256];
    const char *path;
};

static int match(struct dl_phdr_info *info, size_t size, void *data)
{
    struct search *s = data;
    const char *base = strrchr(info->dlpi_name, '/');

    base = base ? base + 1 : info->dlpi_name;
    if (strcmp(base, s->file) != 0)
        return 0;
    s->path = info->dlpi_name;
    return 1;
}

/* The handle of the loaded library NAME ("pf_cam" or "pf_cam.dll" is libpf_cam.so), else 0. */
void *GetModuleHandle(const char *name)
{
    struct search s = { .path = NULL };
    size_t len;

    if (name == NULL)
        return NULL;
    len = strlen(name);
    if (len > 4 && strcasecmp(name + len - 4, ".dll") == 0)
        len -= 4;
    snprintf(s.file, sizeof(s.file), "lib%.*s.so", (int)len, name);
    dl_iterate_phdr(match, &s);
    return s.path ? dlopen(s.path, RTLD_LAZY | RTLD_NOLOAD) : NULL;
}
