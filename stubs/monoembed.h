/* Shared by the stand-ins that must reach Mono's own objects (libpf_cam.so, libuser32.so):
 * calls a static method of a class the running Mono has loaded, through Mono's embedding API
 * found in the process with dlsym. */
#ifndef MONOEMBED_H
#define MONOEMBED_H

#include <dlfcn.h>
#include <stddef.h>

typedef void *(*mono_fn0)(void);
typedef void *(*mono_fn1)(void *);
typedef void *(*mono_fn3)(void *, const char *, const char *);
typedef void *(*mono_method_fn)(void *, const char *, int);
typedef void *(*mono_invoke_fn)(void *, void *, void **, void **);

static void *mono_sym(const char *name)
{
    return dlsym(RTLD_DEFAULT, name);
}

/* Invokes the static method NAME with NARGS arguments of class NS.CLASS in IMAGE (NULL:
 * mscorlib). A thread Mono does not know yet is attached for the call and detached after; a
 * thread that runs managed code already stays in its own domain. */
static void *mono_call(const char *image, const char *ns, const char *cls, const char *name, int nargs, void **args)
{
    void *thread = NULL, *img, *klass, *method, *result = NULL;

    if (((mono_fn0)mono_sym("mono_domain_get"))() == NULL)
        thread = ((mono_fn1)mono_sym("mono_thread_attach"))(((mono_fn0)mono_sym("mono_get_root_domain"))());
    img = image ? ((mono_fn1)mono_sym("mono_image_loaded"))((void *)image) : ((mono_fn0)mono_sym("mono_get_corlib"))();
    klass = img ? ((mono_fn3)mono_sym("mono_class_from_name"))(img, ns, cls) : NULL;
    method = klass ? ((mono_method_fn)mono_sym("mono_class_get_method_from_name"))(klass, name, nargs) : NULL;
    if (method != NULL)
        result = ((mono_invoke_fn)mono_sym("mono_runtime_invoke"))(method, NULL, args, NULL);
    if (thread != NULL)
        ((mono_fn1)mono_sym("mono_thread_detach"))(thread);
    return result;
}

/* The value of a boxed IntPtr or bool that a call returned. */
static void *mono_unbox(void *boxed)
{
    return boxed ? ((mono_fn1)mono_sym("mono_object_unbox"))(boxed) : NULL;
}

#endif
