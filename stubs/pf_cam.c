/* Stand-in for the SYSALIO camera driver pf_cam (libpf_cam.so), called by
 * SYSALIO_SDK_LibWrapper. It is no driver: one camera at board 0, a colour sensor of type 0x21,
 * 1280 x 1024 pixels, 12 bit, whose frames are a moving test pattern made by a thread of its own.
 * The buffers' events are Mono's own event handles, so that a WaitHandle can wait on them. */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#include "monoembed.h"

#define ERR_BOARD   0x80000101u   /* no such board, or it is open already */
#define ERR_HANDLE  0x80000102u   /* the handle is no open board */
#define ERR_BUFFER  0x80000103u   /* no such buffer, or none free */
#define ERR_VALUE   0x80000104u   /* unknown value or size */

#define CCD_X      1280
#define CCD_Y      1024
#define CCD_TYPE   0x21
#define READOUT_MS 40
#define MAXBUF     16

#define PCC_VAL_BOARD_STATUS 1
#define PCC_VAL_CCDXSIZE     2
#define PCC_VAL_CCDYSIZE     3
#define PCC_VAL_EXTMODE      13
#define PCC_VAL_CCDTYPE      14

#define STAT_DONE   0x2
#define STAT_QUEUED 0x4

struct buffer {
    int used;
    unsigned short *mem;
    int size;
    void *event;
    int status;
    unsigned long queued;   /* order in the queue, 0 when not queued */
};

struct camera {
    int open, quit;
    pthread_mutex_t lock;
    pthread_cond_t wake;
    pthread_t thread;
    int running, continuous, triggers;
    unsigned long serial, frame;
    int mode, explevel, exptime, hbin, vbin, gain, offset, bit_pix, shift;
    struct buffer buf[MAXBUF];
};

static struct camera cam0 = { .lock = PTHREAD_MUTEX_INITIALIZER, .wake = PTHREAD_COND_INITIALIZER };

static int valid(struct camera *cam)
{
    return cam == &cam0 && cam->open;
}

static void event_call(const char *name, void *event)
{
    void *args[1] = { &event };
    mono_call(NULL, "System.Threading", "NativeEventCalls", name, 1, args);
}

/* Sets EVENT from a thread of its own that Mono knows only for that call: attached, detached
 * and ended with it. */
static void *event_set(void *event)
{
    event_call("SetEvent_internal", event);
    return NULL;
}

static void *event_create(void)
{
    unsigned char manual = 1, initial = 0;
    int error = 0;
    void *args[4] = { &manual, &initial, NULL, &error };
    void **handle = mono_unbox(mono_call(NULL, "System.Threading", "NativeEventCalls", "CreateEvent_internal", 4, args));
    return handle ? *handle : NULL;
}

static void actual_size(struct camera *cam, int *x, int *y)
{
    *x = cam->hbin == 1 ? CCD_X / 2 : CCD_X;
    *y = cam->vbin == 1 ? CCD_Y / 2 : CCD_Y;
}

/* Red sites of each 2x2 cell carry a horizontal ramp that moves with every frame, blue sites a
 * vertical one, green sites their mean. */
static void write_pattern(struct camera *cam, unsigned short *mem, int size)
{
    int w, h, x, y, maxv = (1 << cam->bit_pix) - 1;

    actual_size(cam, &w, &h);
    for (y = 0; y < h; y++)
        for (x = 0; x < w && (y * w + x + 1) * 2 <= size; x++) {
            int red = (int)((x + cam->frame * 16) % w) * maxv / w;
            int blue = y * maxv / h;
            int v = (x & 1) == (y & 1) ? ((x & 1) ? blue : red) : (red + blue) / 2;
            mem[y * w + x] = (unsigned short)v;
        }
}

static int exposing(struct camera *cam)
{
    return cam->running && (cam->continuous || cam->triggers > 0);
}

/* Exposes one frame after another while the camera runs and is triggered, each into the oldest
 * queued buffer. */
static void *frame_thread(void *arg)
{
    struct camera *cam = arg;

    pthread_mutex_lock(&cam->lock);
    while (!cam->quit) {
        struct timespec until;
        long ms;
        struct buffer *oldest = NULL;
        int i;

        if (!exposing(cam)) {
            pthread_cond_wait(&cam->wake, &cam->lock);
            continue;
        }
        ms = (cam->mode & 0xF0) == 0x10 ? cam->exptime / 1000 : cam->exptime;
        clock_gettime(CLOCK_REALTIME, &until);
        until.tv_nsec += (ms + READOUT_MS) % 1000 * 1000000L;
        until.tv_sec += (ms + READOUT_MS) / 1000 + until.tv_nsec / 1000000000L;
        until.tv_nsec %= 1000000000L;
        while (!cam->quit && exposing(cam) && pthread_cond_timedwait(&cam->wake, &cam->lock, &until) == 0)
            ;
        if (cam->quit || !exposing(cam))
            continue;
        if (!cam->continuous)
            cam->triggers--;
        cam->frame++;
        for (i = 0; i < MAXBUF; i++)
            if (cam->buf[i].queued && (!oldest || cam->buf[i].queued < oldest->queued))
                oldest = &cam->buf[i];
        if (oldest) {
            pthread_t setter;

            /* The event is set before the status says done, both under the lock, so nobody
             * sees a done buffer whose event is not set yet. */
            write_pattern(cam, oldest->mem, oldest->size);
            if (pthread_create(&setter, NULL, event_set, oldest->event) == 0)
                pthread_join(setter, NULL);
            oldest->status = (oldest->status & ~STAT_QUEUED) | STAT_DONE;
            oldest->queued = 0;
        }
    }
    pthread_mutex_unlock(&cam->lock);
    return NULL;
}

static struct buffer *buffer_of(struct camera *cam, int bufnr)
{
    if (bufnr < 0 || bufnr >= MAXBUF || !cam->buf[bufnr].used)
        return NULL;
    return &cam->buf[bufnr];
}

unsigned int INITBOARD(int board, void **handle)
{
    if (board != 0 || cam0.open)
        return ERR_BOARD;
    cam0.open = 1;
    cam0.quit = cam0.running = cam0.continuous = cam0.triggers = 0;
    cam0.mode = 0x31;
    cam0.exptime = 10;
    cam0.hbin = cam0.vbin = 0;
    cam0.bit_pix = 12;
    pthread_create(&cam0.thread, NULL, frame_thread, &cam0);
    *handle = &cam0;
    return 0;
}

unsigned int FREE_BUFFER(struct camera *cam, int bufnr);

unsigned int CLOSEBOARD(void **handle)
{
    struct camera *cam = *handle;
    int i;

    if (!valid(cam))
        return ERR_HANDLE;
    pthread_mutex_lock(&cam->lock);
    cam->quit = 1;
    pthread_cond_broadcast(&cam->wake);
    pthread_mutex_unlock(&cam->lock);
    pthread_join(cam->thread, NULL);
    for (i = 0; i < MAXBUF; i++)
        if (cam->buf[i].used)
            FREE_BUFFER(cam, i);
    cam->open = 0;
    *handle = NULL;
    return 0;
}

unsigned int GETBOARDVAL(struct camera *cam, int pcc_val, int *data)
{
    if (!valid(cam))
        return ERR_HANDLE;
    switch (pcc_val) {
    case PCC_VAL_BOARD_STATUS: *data = cam->running ? 1 : 0; break;
    case PCC_VAL_CCDXSIZE:     *data = CCD_X; break;
    case PCC_VAL_CCDYSIZE:     *data = CCD_Y; break;
    case PCC_VAL_CCDTYPE:      *data = CCD_TYPE; break;
    case PCC_VAL_EXTMODE:      *data = 0; break;
    default:                   return ERR_VALUE;
    }
    return 0;
}

unsigned int SETMODE(struct camera *cam, int mode, int explevel, int exptime, int hbin, int vbin,
                     int gain, int offset, int bit_pix, int shift)
{
    if (!valid(cam))
        return ERR_HANDLE;
    pthread_mutex_lock(&cam->lock);
    cam->mode = mode; cam->explevel = explevel; cam->exptime = exptime;
    cam->hbin = hbin; cam->vbin = vbin; cam->gain = gain; cam->offset = offset;
    cam->bit_pix = bit_pix; cam->shift = shift;
    pthread_mutex_unlock(&cam->lock);
    return 0;
}

unsigned int GETMODE(struct camera *cam, int *mode, int *explevel, int *exptime, int *hbin, int *vbin,
                     int *gain, int *offset, int *bit_pix, int *shift)
{
    if (!valid(cam))
        return ERR_HANDLE;
    *mode = cam->mode; *explevel = cam->explevel; *exptime = cam->exptime;
    *hbin = cam->hbin; *vbin = cam->vbin; *gain = cam->gain; *offset = cam->offset;
    *bit_pix = cam->bit_pix; *shift = cam->shift;
    return 0;
}

unsigned int GETSIZES(struct camera *cam, int *ccdx, int *ccdy, int *actualx, int *actualy, int *bit_pix)
{
    if (!valid(cam))
        return ERR_HANDLE;
    *ccdx = CCD_X;
    *ccdy = CCD_Y;
    actual_size(cam, actualx, actualy);
    *bit_pix = cam->bit_pix;
    return 0;
}

static unsigned int set_running(struct camera *cam, int running)
{
    if (!valid(cam))
        return ERR_HANDLE;
    pthread_mutex_lock(&cam->lock);
    cam->running = running;
    cam->continuous = cam->triggers = 0;
    pthread_cond_broadcast(&cam->wake);
    pthread_mutex_unlock(&cam->lock);
    return 0;
}

unsigned int START_CAMERA(struct camera *cam)
{
    return set_running(cam, 1);
}

unsigned int STOP_CAMERA(struct camera *cam)
{
    return set_running(cam, 0);
}

/* Async mode: one exposure a trigger. Video mode: the first trigger starts exposing frame after
 * frame until the camera stops. */
unsigned int TRIGGER_CAMERA(struct camera *cam)
{
    if (!valid(cam))
        return ERR_HANDLE;
    pthread_mutex_lock(&cam->lock);
    if (cam->running) {
        if ((cam->mode & 0xF0) == 0x30)
            cam->continuous = 1;
        else
            cam->triggers++;
        pthread_cond_broadcast(&cam->wake);
    }
    pthread_mutex_unlock(&cam->lock);
    return 0;
}

unsigned int ALLOCATE_BUFFER_EX(struct camera *cam, int *bufnr, int size, void **event, void **adr)
{
    struct buffer *b = NULL;
    int i;

    if (!valid(cam))
        return ERR_HANDLE;
    if (size <= 0)
        return ERR_VALUE;
    if (*bufnr == -1) {
        for (i = 0; i < MAXBUF && !b; i++)
            if (!cam->buf[i].used)
                *bufnr = i, b = &cam->buf[i];
    } else if (*bufnr >= 0 && *bufnr < MAXBUF && !cam->buf[*bufnr].used)
        b = &cam->buf[*bufnr];
    if (b == NULL)
        return ERR_BUFFER;
    b->mem = calloc(1, size);
    b->event = event_create();
    if (b->mem == NULL || b->event == NULL) {
        free(b->mem);
        return ERR_BUFFER;
    }
    b->size = size;
    b->status = 0;
    b->queued = 0;
    b->used = 1;
    *event = b->event;
    *adr = b->mem;
    return 0;
}

unsigned int FREE_BUFFER(struct camera *cam, int bufnr)
{
    struct buffer *b;

    if (!valid(cam))
        return ERR_HANDLE;
    pthread_mutex_lock(&cam->lock);
    b = buffer_of(cam, bufnr);
    if (b) {
        free(b->mem);
        memset(b, 0, sizeof(*b));
    }
    pthread_mutex_unlock(&cam->lock);
    return b ? 0 : ERR_BUFFER;
}

unsigned int ADD_BUFFER_TO_LIST(struct camera *cam, int bufnr, int size, int offset, int data)
{
    struct buffer *b;
    unsigned int res = 0;

    if (!valid(cam))
        return ERR_HANDLE;
    pthread_mutex_lock(&cam->lock);
    b = buffer_of(cam, bufnr);
    if (b == NULL)
        res = ERR_BUFFER;
    else if (size > b->size)
        res = ERR_VALUE;
    else {
        /* The event is reset before the buffer is queued, so a frame can't land in between. */
        event_call("ResetEvent_internal", b->event);
        b->status = STAT_QUEUED;
        b->queued = ++cam->serial;
    }
    pthread_mutex_unlock(&cam->lock);
    return res;
}

static void unqueue(struct buffer *b)
{
    b->status &= ~STAT_QUEUED;
    b->queued = 0;
}

unsigned int REMOVE_BUFFER_FROM_LIST(struct camera *cam, int bufnr)
{
    struct buffer *b;

    if (!valid(cam))
        return ERR_HANDLE;
    pthread_mutex_lock(&cam->lock);
    b = buffer_of(cam, bufnr);
    if (b)
        unqueue(b);
    pthread_mutex_unlock(&cam->lock);
    return b ? 0 : ERR_BUFFER;
}

unsigned int REMOVE_ALL_BUFFERS_FROM_LIST(struct camera *cam)
{
    int i;

    if (!valid(cam))
        return ERR_HANDLE;
    pthread_mutex_lock(&cam->lock);
    for (i = 0; i < MAXBUF; i++)
        unqueue(&cam->buf[i]);
    pthread_mutex_unlock(&cam->lock);
    return 0;
}

unsigned int GETBUFFER_STATUS(struct camera *cam, int bufnr, int mode, int *stat, int len)
{
    struct buffer *b;

    if (!valid(cam))
        return ERR_HANDLE;
    pthread_mutex_lock(&cam->lock);
    b = buffer_of(cam, bufnr);
    if (b && len >= (int)sizeof(int))
        *stat = b->status;
    pthread_mutex_unlock(&cam->lock);
    return b ? 0 : ERR_BUFFER;
}
