/* Stand-in for the convert dialog PCO_CDlg (libPCO_CDlg.so), called by PCO_Convert_Lib. The real
 * one is a window of its own; this one has none and posts no messages, since nobody works it
 * here. It keeps the dialog's state: its parent, message id and position, the display values it
 * shares with its converter, and the frame it was handed last. */
#include <pthread.h>
#include <stdlib.h>

#include "PCO_Conv.h"

struct dialog {
    int hwnd;
    void *parent;
    int msg_id, xpos, ypos;
    PCO_Display display;
    int width, height, raw_min, raw_max;
    struct dialog *next;
};

static struct dialog *dialogs;
static int windows;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* Locks the table and returns the dialog HANDLE, or unlocks it and returns NULL. */
static struct dialog *lookup(void *handle)
{
    struct dialog *d;

    pthread_mutex_lock(&lock);
    for (d = dialogs; d && d != handle; d = d->next)
        ;
    if (d == NULL)
        pthread_mutex_unlock(&lock);
    return d;
}

int PCO_OpenConvertDialog(void **handle, void *parent, const char *title, int msg_id, void *converter,
                          int xpos, int ypos)
{
    struct dialog *d = calloc(1, sizeof(*d));
    int err;

    if (d == NULL)
        return PCO_CONV_ERR_VALUE;
    if ((err = PCO_ConvertGetDisplay(converter, &d->display)) != 0) {
        free(d);
        return err;
    }
    d->parent = parent;
    d->msg_id = msg_id;
    d->xpos = xpos;
    d->ypos = ypos;
    pthread_mutex_lock(&lock);
    d->hwnd = ++windows;
    d->next = dialogs;
    dialogs = d;
    pthread_mutex_unlock(&lock);
    *handle = d;
    return 0;
}

int PCO_CloseConvertDialog(void *handle)
{
    struct dialog **p;

    if (lookup(handle) == NULL)
        return PCO_CONV_ERR_HANDLE;
    for (p = &dialogs; *p != handle; p = &(*p)->next)
        ;
    *p = (*p)->next;
    pthread_mutex_unlock(&lock);
    free(handle);
    return 0;
}

int PCO_GetStatusConvertDialog(void *handle, int *hwnd, int *status)
{
    struct dialog *d = lookup(handle);

    if (d == NULL)
        return PCO_CONV_ERR_HANDLE;
    *hwnd = d->hwnd;
    *status = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

/* The dialog takes the converter's display values. */
int PCO_SetConvertDialog(void *handle, void *converter)
{
    struct dialog *d = lookup(handle);
    int err;

    if (d == NULL)
        return PCO_CONV_ERR_HANDLE;
    err = PCO_ConvertGetDisplay(converter, &d->display);
    pthread_mutex_unlock(&lock);
    return err;
}

/* The converter takes the dialog's display values. */
int PCO_GetConvertDialog(void *handle, void *converter)
{
    struct dialog *d = lookup(handle);
    int err;

    if (d == NULL)
        return PCO_CONV_ERR_HANDLE;
    err = PCO_ConvertSetDisplay(converter, &d->display);
    pthread_mutex_unlock(&lock);
    return err;
}

int PCO_SetDataToDialog(void *handle, int width, int height, unsigned short *raw, unsigned char *image)
{
    struct dialog *d;
    long i;

    if (width <= 0 || height <= 0 || raw == NULL)
        return PCO_CONV_ERR_VALUE;
    if ((d = lookup(handle)) == NULL)
        return PCO_CONV_ERR_HANDLE;
    d->width = width;
    d->height = height;
    d->raw_min = 0xFFFF;
    d->raw_max = 0;
    for (i = 0; i < (long)width * height; i++) {
        if (raw[i] < d->raw_min) d->raw_min = raw[i];
        if (raw[i] > d->raw_max) d->raw_max = raw[i];
    }
    pthread_mutex_unlock(&lock);
    return 0;
}
