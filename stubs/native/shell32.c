/*
 * Replacement for shell32.dll's ShellExecuteA, as Execute.start/start2 (src/unitAll.cs) call it,
 * for Mono on Linux: starts the program lpFile (its quotes taken off, '\' read as '/') with
 * lpParameters as its command line, split into arguments the way a Windows program splits its own
 * (spaces separate, "..." groups, \" is a quote), in lpDirectory when one is given, and does not
 * wait for it (a thread collects it when it ends). The verb and the show mode are not used.
 * Returns 42, or 2 when the file cannot be run.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <unistd.h>
#include <sys/wait.h>
#include <pthread.h>

/* Windowsのコマンドライン規則で引数に分ける */
static int split(const char *p, char **argv, int max)
{
    int argc = 0;
    while (*p && argc < max) {
        char *out = malloc(strlen(p) + 1), *o = out;
        int inq = 0;
        p += strspn(p, " \t");
        if (!*p) {
            free(out);
            break;
        }
        while (*p && (inq || (*p != ' ' && *p != '\t'))) {
            if (*p == '\\') {
                int n = (int)strspn(p, "\\");
                p += n;
                if (*p == '"') {
                    for (; n >= 2; n -= 2) *o++ = '\\';
                    if (n) *o++ = *p++;
                } else
                    for (; n > 0; n--) *o++ = '\\';
            } else if (*p == '"') {
                if (inq && p[1] == '"') {
                    *o++ = '"';
                    p += 2;
                } else {
                    inq = !inq;
                    p++;
                }
            } else
                *o++ = *p++;
        }
        *o = 0;
        argv[argc++] = out;
    }
    return argc;
}

static void *reap(void *pid)
{
    int status;
    waitpid((pid_t)(intptr_t)pid, &status, 0);
    return NULL;
}

intptr_t ShellExecuteA(void *hwnd, const char *verb, const char *file, const char *params,
                       const char *dir, int show)
{
    char *argv[256], *path, *c;
    size_t n;
    int argc, i;
    pid_t pid;
    pthread_t waiter;
    (void)hwnd;
    (void)verb;
    (void)show;
    if (!file) return 2;
    path = strdup(file);
    for (c = path; *c; c++)
        if (*c == '\\') *c = '/';
    n = strlen(path);
    if (n >= 2 && path[0] == '"' && path[n - 1] == '"') {
        memmove(path, path + 1, n - 2);
        path[n - 2] = 0;
    }
    if (strchr(path, '/') && access(path, X_OK) != 0) {
        free(path);
        return 2;
    }
    argv[0] = path;
    argc = 1 + split(params ? params : "", argv + 1, 254);
    argv[argc] = NULL;

    pid = fork();
    if (pid == 0) {
        long fd, max = sysconf(_SC_OPEN_MAX);
        for (fd = 3; fd < max && fd < 65536; fd++) close((int)fd);
        if (dir && *dir && chdir(dir) != 0) _exit(127);
        execvp(path, argv);
        _exit(127);
    }
    /* 待たずに戻り、終わったプログラムは別スレッドで片付ける */
    if (pid > 0 && pthread_create(&waiter, NULL, reap, (void *)(intptr_t)pid) == 0)
        pthread_detach(waiter);
    for (i = 0; i < argc; i++) free(argv[i]);
    return pid > 0 ? 42 : 2;
}
