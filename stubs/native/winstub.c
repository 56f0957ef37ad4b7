/* Stand-in for the Windows DLLs the program calls: winmm.dll's mciSendString and user32.dll's
 * FindWindow, ShowWindow and SetForegroundWindow; Mono maps both DLL names here (App.config's
 * dllmap). The MCI devices play no sound: they keep a position in milliseconds that the clock
 * moves on while playing, and a WAV file's length from its header; like MCI, an open refuses an
 * alias already open and a file it cannot read (a Windows path's backslashes are taken as
 * slashes). FindWindow finds no window. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define DEVICES 16
#define MCIERR_INVALID_DEVICE_NAME 263
#define MCIERR_UNRECOGNIZED_COMMAND 261
#define MCIERR_FILE_NOT_FOUND 275
#define MCIERR_DUPLICATE_ALIAS 289

typedef struct {
    char alias[128];
    int used;
    int playing;
    int paused;
    double position;
    double length;
    double end;
    double since;
    int volume;
} device;

static device devices[DEVICES];

static double now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000.0 + t.tv_nsec / 1e6;
}

/* The data size over the byte rate of a WAV file's header, in milliseconds; 0 otherwise. */
static double wav_length(const char *path)
{
    FILE *f = fopen(path, "rb");
    unsigned char head[12], chunk[8];
    uint32_t byte_rate = 0;
    double length = 0;
    if (!f)
        return 0;
    if (fread(head, 1, 12, f) == 12 && memcmp(head, "RIFF", 4) == 0) {
        while (fread(chunk, 1, 8, f) == 8) {
            uint32_t size = chunk[4] | chunk[5] << 8 | chunk[6] << 16 | (uint32_t)chunk[7] << 24;
            if (memcmp(chunk, "data", 4) == 0) {
                if (byte_rate)
                    length = size * 1000.0 / byte_rate;
                break;
            }
            if (memcmp(chunk, "fmt ", 4) == 0 && size >= 12) {
                unsigned char fmt[12];
                if (fread(fmt, 1, 12, f) != 12)
                    break;
                byte_rate = fmt[8] | fmt[9] << 8 | fmt[10] << 16 | (uint32_t)fmt[11] << 24;
                size -= 12;
            }
            fseek(f, size + (size & 1), SEEK_CUR);
        }
    }
    fclose(f);
    return length;
}

static device *find(const char *alias)
{
    for (int i = 0; i < DEVICES; i++)
        if (devices[i].used && strcasecmp(devices[i].alias, alias) == 0)
            return &devices[i];
    return NULL;
}

/* Moves a playing device's position on by the time since it started, stopping at its end. */
static void update(device *d)
{
    if (d->playing) {
        double t = now_ms();
        d->position += t - d->since;
        d->since = t;
        if (d->position >= d->end) {
            d->position = d->end;
            d->playing = 0;
        }
    }
}

static void reply(char *ret, int len, const char *text)
{
    if (ret && len > 0)
        snprintf(ret, len, "%s", text);
}

/* The word after key in the command, or NULL. */
static const char *after(char **words, int count, const char *key)
{
    for (int i = 0; i + 1 < count; i++)
        if (strcasecmp(words[i], key) == 0)
            return words[i + 1];
    return NULL;
}

int64_t mciSendString(const char *command, char *ret, int len, void *callback)
{
    char buffer[2048], *words[32], *p;
    int count = 0;
    device *d;
    (void)callback;
    reply(ret, len, "");
    snprintf(buffer, sizeof buffer, "%s", command ? command : "");
    for (p = buffer; *p && count < 32;) {
        while (*p == ' ')
            p++;
        if (!*p)
            break;
        if (*p == '"') {
            words[count++] = ++p;
            while (*p && *p != '"')
                p++;
        } else {
            words[count++] = p;
            while (*p && *p != ' ')
                p++;
        }
        if (*p)
            *p++ = 0;
    }
    if (count < 2)
        return MCIERR_UNRECOGNIZED_COMMAND;
    if (strcasecmp(words[0], "open") == 0) {
        const char *alias = after(words, count, "alias");
        FILE *f;
        if (!alias)
            alias = words[1];
        if (find(alias))
            return MCIERR_DUPLICATE_ALIAS;
        for (p = words[1]; *p; p++)
            if (*p == '\\')
                *p = '/';
        if (!(f = fopen(words[1], "rb")))
            return MCIERR_FILE_NOT_FOUND;
        fclose(f);
        d = NULL;
        for (int i = 0; !d && i < DEVICES; i++)
            if (!devices[i].used)
                d = &devices[i];
        if (!d)
            return MCIERR_INVALID_DEVICE_NAME;
        memset(d, 0, sizeof *d);
        d->used = 1;
        d->volume = 1000;
        snprintf(d->alias, sizeof d->alias, "%s", alias);
        d->length = d->end = wav_length(words[1]);
        return 0;
    }
    d = find(words[1]);
    if (!d)
        return MCIERR_INVALID_DEVICE_NAME;
    update(d);
    if (strcasecmp(words[0], "play") == 0) {
        const char *from = after(words, count, "from"), *to = after(words, count, "to");
        if (from)
            d->position = atof(from);
        d->end = to ? atof(to) : d->length;
        d->paused = 0;
        if (d->end <= d->position) {
            d->position = d->end;
            d->playing = 0;
        } else {
            d->playing = 1;
            d->since = now_ms();
        }
    } else if (strcasecmp(words[0], "resume") == 0) {
        if (d->paused && d->position < d->end) {
            d->playing = 1;
            d->paused = 0;
            d->since = now_ms();
        }
    } else if (strcasecmp(words[0], "pause") == 0) {
        d->paused = d->playing;
        d->playing = 0;
    } else if (strcasecmp(words[0], "stop") == 0) {
        d->playing = d->paused = 0;
    } else if (strcasecmp(words[0], "seek") == 0) {
        const char *to = after(words, count, "to");
        d->position = to ? atof(to) : 0;
        d->playing = d->paused = 0;
    } else if (strcasecmp(words[0], "close") == 0) {
        d->used = 0;
    } else if (strcasecmp(words[0], "setaudio") == 0) {
        const char *to = after(words, count, "to");
        if (to)
            d->volume = atoi(to);
    } else if (strcasecmp(words[0], "status") == 0 && count > 2) {
        char text[32];
        if (strcasecmp(words[2], "position") == 0)
            snprintf(text, sizeof text, "%d", (int)d->position);
        else if (strcasecmp(words[2], "length") == 0)
            snprintf(text, sizeof text, "%d", (int)d->length);
        else if (strcasecmp(words[2], "mode") == 0)
            snprintf(text, sizeof text, "%s", d->playing ? "playing" : d->paused ? "paused" : "stopped");
        else if (strcasecmp(words[2], "volume") == 0)
            snprintf(text, sizeof text, "%d", d->volume);
        else
            return MCIERR_UNRECOGNIZED_COMMAND;
        reply(ret, len, text);
    } else {
        return MCIERR_UNRECOGNIZED_COMMAND;
    }
    return 0;
}

void *FindWindow(const char *class_name, const char *window_name)
{
    (void)class_name;
    (void)window_name;
    return NULL;
}

int ShowWindow(void *window, int command)
{
    (void)window;
    (void)command;
    return 0;
}

int SetForegroundWindow(void *window)
{
    (void)window;
    return 0;
}
