/* Stand-in for the converter's crypt library PCO_Crypt (libPCO_Crypt.so): keeps a table of the
 * application names registered with their module handles. Nothing is refused or unlocked by it. */
#include <pthread.h>
#include <string.h>

#define MAXAPP  16
#define MAXNAME 64

static struct {
    int used;
    void *module;
    char name[MAXNAME];
} apps[MAXAPP];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* NAME is read up to its terminating 0 or a character that is no printable ASCII. Returns the registration's number, or -1 when the table
 * is full. */
int PCO_SetAppNameHandle(const unsigned char *name, void *module)
{
    int i, n;

    pthread_mutex_lock(&lock);
    for (i = 0; i < MAXAPP && apps[i].used; i++)
        ;
    if (i < MAXAPP) {
        apps[i].used = 1;
        apps[i].module = module;
        for (n = 0; n < MAXNAME - 1 && name && name[n] >= ' ' && name[n] < 0x7F; n++)
            apps[i].name[n] = (char)name[n];
        apps[i].name[n] = 0;
    }
    pthread_mutex_unlock(&lock);
    return i < MAXAPP ? i : -1;
}

int PCO_RemoveAppName(int num)
{
    int err = -1;

    pthread_mutex_lock(&lock);
    if (num >= 0 && num < MAXAPP && apps[num].used) {
        memset(&apps[num], 0, sizeof(apps[num]));
        err = 0;
    }
    pthread_mutex_unlock(&lock);
    return err;
}
