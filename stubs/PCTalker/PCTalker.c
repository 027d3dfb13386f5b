/*
 * PCTalker: plain stand-in for the screen reader program Scr (src/unitAll.cs) talks to. Run it as
 * a program named PCTalker (Mono names a process after its executable file, so Scr finds it).
 * It takes the texts the PCTKUSR replacement (stubs/native/PCTKUSR.c) leaves in the spool folder
 * /tmp/PCTalker, oldest first, and "speaks" each by appending it as one line to its log:
 *     PCTalker [log]        (log: PCTalker.log beside the program)
 * Texts left there before it started are dropped. No sound is made.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <libgen.h>
#include <dirent.h>
#include <sys/stat.h>

#define SPOOL "/tmp/PCTalker"

static int text_file(const struct dirent *e)
{
    size_t n = strlen(e->d_name);
    return n > 4 && strcmp(e->d_name + n - 4, ".txt") == 0;
}

/* 読み上げ待ちのテキストを古い順に処理する */
static void take(const char *log, int speak)
{
    struct dirent **list;
    char path[512], buf[4096];
    int i, n = scandir(SPOOL, &list, text_file, alphasort);
    for (i = 0; i < n; i++) {
        snprintf(path, sizeof path, SPOOL "/%s", list[i]->d_name);
        if (speak) {
            FILE *in = fopen(path, "rb"), *out = fopen(log, "ab");
            size_t k;
            if (in && out) {
                while ((k = fread(buf, 1, sizeof buf, in)) > 0)
                    fwrite(buf, 1, k, out);
                fputc('\n', out);
            }
            if (in) fclose(in);
            if (out) fclose(out);
        }
        unlink(path);
        free(list[i]);
    }
    if (n >= 0) free(list);
}

int main(int argc, char **argv)
{
    char log[4096];
    if (argc > 1) {
        snprintf(log, sizeof log, "%s", argv[1]);
    } else {
        char self[4000];
        ssize_t n = readlink("/proc/self/exe", self, sizeof self - 1);
        self[n > 0 ? n : 0] = 0;
        snprintf(log, sizeof log, "%s/PCTalker.log", n > 0 ? dirname(self) : ".");
    }
    mkdir(SPOOL, 0777);
    take(log, 0);
    for (;;) {
        take(log, 1);
        usleep(20000);
    }
}
