/*
 * Replacement for the two kernel32.dll INI functions IniFile (src/IniFile.cs) calls, for Mono on
 * Linux: reads and writes "[section] key=value" files as Windows does. Section and key names are
 * compared without case; a missing file, section or key gives the default; the value is cut to
 * the buffer size less one (bytes, at a UTF-8 character boundary). Writing creates the file,
 * section or key, replaces a value, and a NULL value removes the key. Strings and files are UTF-8;
 * '\' in the path is read as '/'.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *unix_path(const char *path)
{
    char *p = strdup(path ? path : ""), *c;
    for (c = p; *c; c++)
        if (*c == '\\') *c = '/';
    return p;
}

static char *read_all(const char *path)
{
    FILE *f = fopen(path, "rb");
    long n;
    char *buf;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    fseek(f, 0, SEEK_SET);
    buf = malloc(n + 1);
    n = (long)fread(buf, 1, n, f);
    buf[n] = 0;
    fclose(f);
    return buf;
}

/* trims spaces in place, returns the start */
static char *trim(char *s, char *end)
{
    while (s < end && isspace((unsigned char)*s)) s++;
    while (end > s && isspace((unsigned char)end[-1])) end--;
    *end = 0;
    return s;
}

/* one parsed line: a section header, a key=value entry, or anything else */
typedef struct { const char *start, *next; char *name, *value; int section; } line_t;

static int next_line(const char *p, line_t *ln)
{
    const char *e;
    char *copy, *eq;
    if (!*p) return 0;
    e = strchr(p, '\n');
    if (!e) e = p + strlen(p);
    ln->start = p;
    ln->next = *e ? e + 1 : e;
    copy = strndup(p, e - p);
    ln->name = trim(copy, copy + strlen(copy));
    ln->value = NULL;
    ln->section = 0;
    if (ln->name[0] == '[') {
        char *close = strchr(ln->name, ']');
        if (close) { *close = 0; ln->name = trim(ln->name + 1, close); ln->section = 1; }
    } else if (ln->name[0] != ';' && (eq = strchr(ln->name, '=')) != NULL) {
        ln->value = trim(eq + 1, eq + 1 + strlen(eq + 1));
        ln->name = trim(ln->name, eq);
    }
    ln->name = strdup(ln->name);
    if (ln->value) ln->value = strdup(ln->value);
    free(copy);
    return 1;
}

static void free_line(line_t *ln) { free(ln->name); free(ln->value); }

static void copy_out(char *out, int size, const char *value)
{
    int n = (int)strlen(value);
    if (size <= 0) return;
    if (n > size - 1) {
        n = size - 1;
        while (n > 0 && ((unsigned char)value[n] & 0xC0) == 0x80) n--;
    }
    memcpy(out, value, n);
    out[n] = 0;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *out, int size, const char *file)
{
    char *path = unix_path(file), *text = read_all(path);
    const char *p = text, *found = NULL;
    int in_section = 0;
    line_t ln;
    free(path);
    if (text && !strncmp(text, "\xEF\xBB\xBF", 3)) p += 3;
    while (text && !found && next_line(p, &ln)) {
        if (ln.section) in_section = section && !strcasecmp(ln.name, section);
        else if (in_section && ln.value && key && !strcasecmp(ln.name, key)) {
            copy_out(out, size, ln.value);
            found = ln.start;
        }
        free_line(&ln);
        p = ln.next;
    }
    if (!found) copy_out(out, size, def ? def : "");
    free(text);
    return (int)strlen(out);
}

int WritePrivateProfileString(const char *section, const char *key, const char *value,
                              const char *file)
{
    char *path = unix_path(file), *text = read_all(path);
    const char *p, *cut = NULL, *resume = NULL, *sec_end = NULL;
    int in_section = 0;
    line_t ln;
    FILE *f;
    if (!text) text = strdup("");
    p = text;
    while (!cut && next_line(p, &ln)) {
        if (ln.section) {
            if (in_section) sec_end = ln.start;
            in_section = section && !strcasecmp(ln.name, section);
            if (in_section) sec_end = NULL;
        } else if (in_section && ln.value && key && !strcasecmp(ln.name, key)) {
            cut = ln.start;
            resume = ln.next;
        }
        free_line(&ln);
        p = ln.next;
        if (in_section && !cut) sec_end = p;
    }
    f = fopen(path, "wb");
    free(path);
    if (!f) { free(text); return 0; }
    if (cut) {                              /* replace or remove the key's line */
        fwrite(text, 1, cut - text, f);
        if (value) fprintf(f, "%s=%s\r\n", key, value);
        fputs(resume, f);
    } else if (sec_end) {                   /* add the key at the end of its section */
        fwrite(text, 1, sec_end - text, f);
        if (sec_end > text && sec_end[-1] != '\n') fputs("\r\n", f);
        if (value) fprintf(f, "%s=%s\r\n", key, value);
        fputs(sec_end, f);
    } else {                                /* add the section */
        fputs(text, f);
        if (value && key) {
            if (*text && text[strlen(text) - 1] != '\n') fputs("\r\n", f);
            fprintf(f, "[%s]\r\n%s=%s\r\n", section, key, value);
        }
    }
    fclose(f);
    free(text);
    return 1;
}
