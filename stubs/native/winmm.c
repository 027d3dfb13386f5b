/*
 * Plain stand-in for the sound device behind winmm.dll's mciSendString, for Mono on Linux: it
 * takes exactly the MCI command strings MciPlayer (src/unitAll.cs) sends and makes no sound.
 *   open "<file>" alias <a>          length from the WAV file's header (data bytes / bytes per s)
 *   play <a> [notify] | play <a> from <ms>
 *   seek <a> to start|end|<ms>       stops the alias there
 *   pause <a>, resume <a>, stop <a>, close <a>
 *   status <a> position|mode         position in ms; mode playing, paused or stopped
 *   setaudio <a> volume to <n>, set <a> speed <n>
 * While playing, the position advances with the clock times speed/1000; at the length the mode
 * becomes stopped. "status <a> volume|speed" also answers, so what was set can be read back.
 * Returns 0, or the MCI error number. '\' in the file path is read as '/'.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>
#include <time.h>
#include <pthread.h>

#define MCIERR_UNRECOGNIZED_KEYWORD 259
#define MCIERR_UNRECOGNIZED_COMMAND 261
#define MCIERR_INVALID_DEVICE_NAME 263
#define MCIERR_BAD_INTEGER 274
#define MCIERR_FILE_NOT_FOUND 275
#define MCIERR_OUTOFRANGE 282
#define MCIERR_DUPLICATE_ALIAS 289
#define MCIERR_INVALID_FILE 296

enum { STOPPED, PLAYING, PAUSED };

typedef struct Dev {
    char alias[128];
    long length;    /* ms */
    double pos;     /* ms at t0 */
    double t0;      /* clock (ms) when the position was last fixed */
    int mode, speed, volume;
    struct Dev *next;
} Dev;

static Dev *devs;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static double now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000.0 + ts.tv_nsec / 1e6;
}

/* 再生中なら時計から現在位置を求め、終わりに来たら停止にする */
static void update(Dev *d)
{
    double t = now_ms();
    if (d->mode == PLAYING) {
        d->pos += (t - d->t0) * d->speed / 1000.0;
        if (d->pos >= d->length) {
            d->pos = d->length;
            d->mode = STOPPED;
        }
    }
    d->t0 = t;
}

static Dev *find(const char *alias)
{
    Dev *d;
    for (d = devs; d; d = d->next)
        if (strcasecmp(d->alias, alias) == 0) {
            update(d);
            return d;
        }
    return NULL;
}

static uint32_t le32(const unsigned char *p)
{
    return p[0] | p[1] << 8 | (uint32_t)p[2] << 16 | (uint32_t)p[3] << 24;
}

/* WAVのヘッダから長さ(ms)を読む。-1: ファイルなし、-2: WAVでない */
static long wav_length(const char *path)
{
    unsigned char h[12], c[8], fmt[16];
    uint32_t rate = 0;
    long size, at;
    FILE *f = fopen(path, "rb");
    if (!f) return -1;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    fseek(f, 0, SEEK_SET);
    if (fread(h, 1, 12, f) != 12 || memcmp(h, "RIFF", 4) || memcmp(h + 8, "WAVE", 4)) {
        fclose(f);
        return -2;
    }
    while (fread(c, 1, 8, f) == 8) {
        uint32_t n = le32(c + 4);
        at = ftell(f);
        if (!memcmp(c, "fmt ", 4) && n >= 16 && fread(fmt, 1, 16, f) == 16)
            rate = le32(fmt + 8); /* nAvgBytesPerSec */
        else if (!memcmp(c, "data", 4) && rate) {
            fclose(f);
            if (n > (uint64_t)(size - at)) n = size - at;
            return (long)((uint64_t)n * 1000 / rate);
        }
        fseek(f, at + n + (n & 1), SEEK_SET);
    }
    fclose(f);
    return -2;
}

static int number(const char *s, long *v)
{
    char *end;
    if (!s || !*s) return 0;
    *v = strtol(s, &end, 10);
    return *end == 0;
}

static int do_open(char *rest)
{
    char *path, *end, *tok;
    long len;
    Dev *d;
    if (*rest == '"') {
        path = rest + 1;
        end = strchr(path, '"');
        if (!end) return MCIERR_UNRECOGNIZED_KEYWORD;
    } else {
        path = rest;
        end = path + strcspn(path, " \t");
    }
    *end = 0;
    tok = strtok(end + 1, " \t");
    if (!tok || strcasecmp(tok, "alias") || !(tok = strtok(NULL, " \t")))
        return MCIERR_UNRECOGNIZED_KEYWORD;
    if (find(tok)) return MCIERR_DUPLICATE_ALIAS;
    for (end = path; *end; end++)
        if (*end == '\\') *end = '/';
    len = wav_length(path);
    if (len < 0) return len == -1 ? MCIERR_FILE_NOT_FOUND : MCIERR_INVALID_FILE;
    d = calloc(1, sizeof(Dev));
    snprintf(d->alias, sizeof d->alias, "%s", tok);
    d->length = len;
    d->mode = STOPPED;
    d->speed = 1000;
    d->volume = 1000;
    d->t0 = now_ms();
    d->next = devs;
    devs = d;
    return 0;
}

static int command(char *cmd, char *ret, int retlen)
{
    char *verb, *alias, *a1, *a2, *a3;
    long v;
    Dev *d, **pp;
    cmd += strspn(cmd, " \t");
    if (!strncasecmp(cmd, "open", 4) && (cmd[4] == ' ' || cmd[4] == '\t'))
        return do_open(cmd + 5 + strspn(cmd + 5, " \t"));
    if (!(verb = strtok(cmd, " \t"))) return MCIERR_UNRECOGNIZED_COMMAND;
    alias = strtok(NULL, " \t");
    if (!alias) return MCIERR_UNRECOGNIZED_KEYWORD;
    a1 = strtok(NULL, " \t");
    a2 = strtok(NULL, " \t");
    a3 = strtok(NULL, " \t");
    if (!(d = find(alias))) return MCIERR_INVALID_DEVICE_NAME;

    if (!strcasecmp(verb, "play")) {
        if (a1 && !strcasecmp(a1, "from")) {
            if (!number(a2, &v)) return MCIERR_BAD_INTEGER;
            if (v < 0 || v > d->length) return MCIERR_OUTOFRANGE;
            d->pos = v;
        } else if (a1 && strcasecmp(a1, "notify"))
            return MCIERR_UNRECOGNIZED_KEYWORD;
        d->mode = d->pos < d->length ? PLAYING : STOPPED;
    } else if (!strcasecmp(verb, "seek")) {
        if (!a1 || strcasecmp(a1, "to") || !a2) return MCIERR_UNRECOGNIZED_KEYWORD;
        if (!strcasecmp(a2, "start")) v = 0;
        else if (!strcasecmp(a2, "end")) v = d->length;
        else if (!number(a2, &v)) return MCIERR_BAD_INTEGER;
        if (v < 0 || v > d->length) return MCIERR_OUTOFRANGE;
        d->pos = v;
        d->mode = STOPPED;
    } else if (!strcasecmp(verb, "pause")) {
        if (d->mode == PLAYING) d->mode = PAUSED;
    } else if (!strcasecmp(verb, "resume")) {
        if (d->mode == PAUSED) d->mode = PLAYING;
    } else if (!strcasecmp(verb, "stop")) {
        d->mode = STOPPED;
    } else if (!strcasecmp(verb, "close")) {
        for (pp = &devs; *pp != d; pp = &(*pp)->next);
        *pp = d->next;
        free(d);
    } else if (!strcasecmp(verb, "status")) {
        char buf[32];
        if (!a1) return MCIERR_UNRECOGNIZED_KEYWORD;
        if (!strcasecmp(a1, "position")) snprintf(buf, sizeof buf, "%ld", (long)d->pos);
        else if (!strcasecmp(a1, "mode"))
            snprintf(buf, sizeof buf, "%s", d->mode == PLAYING ? "playing" : d->mode == PAUSED ? "paused" : "stopped");
        else if (!strcasecmp(a1, "volume")) snprintf(buf, sizeof buf, "%d", d->volume);
        else if (!strcasecmp(a1, "speed")) snprintf(buf, sizeof buf, "%d", d->speed);
        else return MCIERR_UNRECOGNIZED_KEYWORD;
        if (ret && retlen > 0) snprintf(ret, retlen, "%s", buf);
    } else if (!strcasecmp(verb, "setaudio")) {
        if (!a1 || strcasecmp(a1, "volume") || !a2 || strcasecmp(a2, "to")) return MCIERR_UNRECOGNIZED_KEYWORD;
        if (!number(a3, &v)) return MCIERR_BAD_INTEGER;
        if (v < 0 || v > 1000) return MCIERR_OUTOFRANGE;
        d->volume = v;
    } else if (!strcasecmp(verb, "set")) {
        if (!a1 || strcasecmp(a1, "speed")) return MCIERR_UNRECOGNIZED_KEYWORD;
        if (!number(a2, &v)) return MCIERR_BAD_INTEGER;
        if (v < 0) return MCIERR_OUTOFRANGE;
        d->speed = v;
    } else
        return MCIERR_UNRECOGNIZED_COMMAND;
    return 0;
}

int mciSendString(const char *cmd, char *ret, unsigned int retlen, void *hwnd)
{
    int rc;
    char *copy;
    (void)hwnd;
    if (ret && retlen > 0) ret[0] = 0;
    if (!cmd) return MCIERR_UNRECOGNIZED_COMMAND;
    copy = strdup(cmd);
    pthread_mutex_lock(&lock);
    rc = command(copy, ret, (int)retlen);
    pthread_mutex_unlock(&lock);
    free(copy);
    return rc;
}
