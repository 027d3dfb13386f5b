/*
 * Replacement for PCTKUSR.DLL, the screen reader's speech calls Scr (src/unitAll.cs) makes, for
 * Mono on Linux. It hands each text to the plain stand-in reader stubs/PCTalker through the spool
 * folder /tmp/PCTalker: PCTKPRead drops the text there as <time>-<pid>.txt (UTF-8) and returns;
 * the reader takes the files in order, "speaks" each by appending it to its log and removes it.
 * PCTKGetVStatus reports speaking while a text of this process is still waiting there, and
 * PCTKVReset takes back the ones not spoken yet.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <dirent.h>
#include <sys/stat.h>

#define SPOOL "/tmp/PCTalker"

/* このプロセスの読み上げ待ちファイル名の末尾 */
static int mine(const char *name)
{
    char tail[32];
    size_t n, t;
    snprintf(tail, sizeof tail, "-%d.txt", (int)getpid());
    n = strlen(name);
    t = strlen(tail);
    return n > t && strcmp(name + n - t, tail) == 0;
}

/* 待っているファイルを数え、remove なら消す */
static int pending(int remove)
{
    char path[512];
    struct dirent *e;
    int count = 0;
    DIR *d = opendir(SPOOL);
    if (!d) return 0;
    while ((e = readdir(d)) != NULL) {
        if (!mine(e->d_name)) continue;
        count++;
        if (remove) {
            snprintf(path, sizeof path, SPOOL "/%s", e->d_name);
            unlink(path);
        }
    }
    closedir(d);
    return count;
}

void PCTKPRead(const char *text, unsigned int priority, int analyze)
{
    static unsigned int seq;
    char tmp[512], path[512];
    struct timespec ts;
    FILE *f;
    (void)priority;
    (void)analyze;
    mkdir(SPOOL, 0777);
    clock_gettime(CLOCK_REALTIME, &ts);
    snprintf(path, sizeof path, SPOOL "/%011ld.%09ld.%04u-%d.txt", (long)ts.tv_sec, ts.tv_nsec, seq++ % 10000, (int)getpid());
    snprintf(tmp, sizeof tmp, "%s.part", path);
    if (!(f = fopen(tmp, "wb"))) return;
    fputs(text ? text : "", f);
    fclose(f);
    rename(tmp, path);
}

int PCTKGetVStatus(void)
{
    return pending(0) > 0;
}

void PCTKVReset(void)
{
    pending(1);
}
