/* Stand-in for the image converter PCO_Conv (libPCO_Conv.so), called by PCO_Convert_Lib. It maps
 * each raw 16-bit pixel linearly from the display range [iScale_min, iScale_max] to 0..255:
 * grey, or colour from the 2x2 mosaic cell (red top left, blue bottom right, green the others)
 * weighted by the colour balance iColor_temp / iColor_tint. */
#include <math.h>
#include <pthread.h>
#include <stdlib.h>

#include "PCO_Conv.h"

#define CONVERT_MODE_OUT_RGB32 0x100

struct converter {
    int type;
    PCO_Display display;
    struct converter *next;
};

static struct converter *converters;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* Locks the table and returns the converter HANDLE, or unlocks it and returns NULL. */
static struct converter *lookup(void *handle)
{
    struct converter *c;

    pthread_mutex_lock(&lock);
    for (c = converters; c && c != handle; c = c->next)
        ;
    if (c == NULL)
        pthread_mutex_unlock(&lock);
    return c;
}

/* The colour balance rule, in percent: temp moves red up and blue down, tint moves green. */
static void balance(const PCO_Display *d, double gain[3])
{
    gain[0] = (100.0 + d->iColor_temp) / 100.0;
    gain[1] = (100.0 + d->iColor_tint) / 100.0;
    gain[2] = (100.0 - d->iColor_temp) / 100.0;
}

static unsigned char scale(const PCO_Display *d, double v)
{
    double range = d->iScale_max > d->iScale_min ? d->iScale_max - d->iScale_min : 1;
    double out = (v - d->iScale_min) * 255.0 / range;

    return out <= 0 ? 0 : out >= 255 ? 255 : (unsigned char)(out + 0.5);
}

/* Red, green and blue of the mosaic cell that holds pixel X, Y. */
static void mosaic(const unsigned short *in, int width, int height, int x, int y, double rgb[3])
{
    int x0 = x & ~1, y0 = y & ~1;
    int x1 = x0 + 1 < width ? x0 + 1 : x0, y1 = y0 + 1 < height ? y0 + 1 : y0;

    rgb[0] = in[y0 * width + x0];
    rgb[1] = (in[y0 * width + x1] + in[y1 * width + x0]) / 2.0;
    rgb[2] = in[y1 * width + x1];
}

/* BYTES 1: grey, one byte a pixel; 3: blue, green, red with rows padded to 4 bytes; 4: blue,
 * green, red and a fourth byte. */
static int convert(void *handle, int bytes, int color, int width, int height, const unsigned short *in,
                   unsigned char *out)
{
    struct converter *c;
    double rgb[3], gain[3];
    int stride = bytes == 3 ? (width * 3 + 3) & ~3 : width * bytes;
    int x, y, i;

    if (width <= 0 || height <= 0 || in == NULL || out == NULL)
        return PCO_CONV_ERR_VALUE;
    if ((c = lookup(handle)) == NULL)
        return PCO_CONV_ERR_HANDLE;
    balance(&c->display, gain);
    for (y = 0; y < height; y++) {
        unsigned char *row = out + (long)y * stride;

        for (x = 0; x < width; x++) {
            unsigned char *px = row + x * bytes;

            if (color) {
                mosaic(in, width, height, x, y, rgb);
                for (i = 0; i < 3; i++)
                    px[2 - i] = scale(&c->display, rgb[i] * gain[i]);
            } else
                px[0] = px[1 % bytes] = px[2 % bytes] = scale(&c->display, in[(long)y * width + x]);
            if (bytes == 4)
                px[3] = 0;
        }
    }
    pthread_mutex_unlock(&lock);
    return 0;
}

int PCO_ConvertCreate(void **handle, PCO_SensorInfo *info, int type)
{
    struct converter *c;

    if (handle == NULL || info == NULL || info->wSize < sizeof(PCO_SensorInfo) || type < 1 || type > 4
        || info->iDataBits < 1 || info->iDataBits > 16)
        return PCO_CONV_ERR_VALUE;
    if ((c = calloc(1, sizeof(*c))) == NULL)
        return PCO_CONV_ERR_VALUE;
    c->type = type;
    c->display.wSize = sizeof(PCO_Display);
    c->display.iScale_max = (1 << info->iDataBits) - 1;
    pthread_mutex_lock(&lock);
    c->next = converters;
    converters = c;
    pthread_mutex_unlock(&lock);
    *handle = c;
    return 0;
}

int PCO_ConvertDelete(void *handle)
{
    struct converter **p;

    if (lookup(handle) == NULL)
        return PCO_CONV_ERR_HANDLE;
    for (p = &converters; *p != handle; p = &(*p)->next)
        ;
    *p = (*p)->next;
    pthread_mutex_unlock(&lock);
    free(handle);
    return 0;
}

int PCO_ConvertGetDisplay(void *handle, PCO_Display *display)
{
    struct converter *c = lookup(handle);

    if (c == NULL)
        return PCO_CONV_ERR_HANDLE;
    display->iScale_min = c->display.iScale_min;
    display->iScale_max = c->display.iScale_max;
    display->iColor_temp = c->display.iColor_temp;
    display->iColor_tint = c->display.iColor_tint;
    pthread_mutex_unlock(&lock);
    return 0;
}

int PCO_ConvertSetDisplay(void *handle, PCO_Display *display)
{
    struct converter *c = lookup(handle);

    if (c == NULL)
        return PCO_CONV_ERR_HANDLE;
    c->display.iScale_min = display->iScale_min;
    c->display.iScale_max = display->iScale_max;
    c->display.iColor_temp = display->iColor_temp;
    c->display.iColor_tint = display->iColor_tint;
    pthread_mutex_unlock(&lock);
    return 0;
}

int PCO_Convert16TO8(void *handle, int mode, int colormode, int width, int height, unsigned short *in,
                     unsigned char *out)
{
    return convert(handle, 1, 0, width, height, in, out);
}

int PCO_Convert16TO24(void *handle, int mode, int colormode, int width, int height, unsigned short *in,
                      unsigned char *out)
{
    return convert(handle, mode & CONVERT_MODE_OUT_RGB32 ? 4 : 3, 0, width, height, in, out);
}

int PCO_Convert16TOCOL(void *handle, int mode, int colormode, int width, int height, unsigned short *in,
                       unsigned char *out)
{
    return convert(handle, mode & CONVERT_MODE_OUT_RGB32 ? 4 : 3, 1, width, height, in, out);
}

/* The temp and tint under which the mean red, green and blue of the mosaic inside the box come
 * out equal after PCO_Convert16TOCOL: temp evens red and blue, tint brings green to their level. */
int PCO_GetWhiteBalance(void *handle, int *color_temp, int *tint, int mode, int width, int height,
                        unsigned short *in, int x_min, int y_min, int x_max, int y_max)
{
    double sum[3] = { 0, 0, 0 }, red, green, blue, level;
    long count[3] = { 0, 0, 0 };
    int x, y, site;

    if (x_min < 0 || y_min < 0 || x_max > width || y_max > height || x_min >= x_max || y_min >= y_max
        || in == NULL)
        return PCO_CONV_ERR_VALUE;
    if (lookup(handle) == NULL)
        return PCO_CONV_ERR_HANDLE;
    pthread_mutex_unlock(&lock);
    for (y = y_min; y < y_max; y++)
        for (x = x_min; x < x_max; x++) {
            site = (x & 1) == (y & 1) ? ((x & 1) ? 2 : 0) : 1;
            sum[site] += in[(long)y * width + x];
            count[site]++;
        }
    if (count[0] == 0 || count[1] == 0 || count[2] == 0)
        return PCO_CONV_ERR_VALUE;
    red = sum[0] / count[0];
    green = sum[1] / count[1];
    blue = sum[2] / count[2];
    if (red + blue <= 0 || green <= 0)
        return PCO_CONV_ERR_VALUE;
    level = 2.0 * red * blue / (red + blue);
    *color_temp = (int)lround(100.0 * (blue - red) / (red + blue));
    *tint = (int)lround(100.0 * level / green - 100.0);
    return 0;
}
