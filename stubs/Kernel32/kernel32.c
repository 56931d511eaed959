/* Stand-in for kernel32's INI calls (GetPrivateProfileString, WritePrivateProfileString), which
   007 IniFile.cs calls through [DllImport("kernel32")] and Linux lacks. Mono maps "kernel32" to
   this library (RalsaZo.Atlas.Common.dll.config). Strings come in as UTF-8 (CharSet.Ansi under
   Mono). Sections and keys match without regard to case, as on Windows. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* Reads the whole file into lines; returns the number of lines (0 when the file is missing). */
static int read_lines(const char *file, char ***lines)
{
    FILE *f = fopen(file, "r");
    char buf[4096];
    int n = 0, cap = 16;
    *lines = malloc(cap * sizeof(char *));
    if (!f) return 0;
    while (fgets(buf, sizeof buf, f)) {
        buf[strcspn(buf, "\r\n")] = 0;
        if (n == cap) *lines = realloc(*lines, (cap *= 2) * sizeof(char *));
        (*lines)[n++] = strdup(buf);
    }
    fclose(f);
    return n;
}

/* 1 when the line is the header of the section; -1 when it heads another section; 0 otherwise. */
static int section_line(const char *line, const char *section)
{
    char tmp[4096], *s, *end;
    snprintf(tmp, sizeof tmp, "%s", line);
    s = trim(tmp);
    if (*s != '[' || !(end = strchr(s, ']'))) return 0;
    *end = 0;
    return strcasecmp(trim(s + 1), section) == 0 ? 1 : -1;
}

/* Copies the value when the line holds the key. */
static int key_line(const char *line, const char *key, char *value, size_t size)
{
    char tmp[4096], *s, *eq, *v;
    snprintf(tmp, sizeof tmp, "%s", line);
    s = trim(tmp);
    if (*s == ';' || !(eq = strchr(s, '='))) return 0;
    *eq = 0;
    if (strcasecmp(trim(s), key) != 0) return 0;
    v = trim(eq + 1);
    if (strlen(v) > 1 && (*v == '"' || *v == '\'') && v[strlen(v) - 1] == *v) { v[strlen(v) - 1] = 0; v++; }
    if (value) snprintf(value, size, "%s", v);
    return 1;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    char **lines, value[4096];
    int n = read_lines(file, &lines), i, in = 0, found = 0;
    for (i = 0; i < n; i++) {
        int s = section_line(lines[i], section);
        if (s) in = s > 0;
        else if (in && !found && key_line(lines[i], key, value, sizeof value)) found = 1;
        free(lines[i]);
    }
    free(lines);
    if (size <= 0) return 0;
    snprintf(ret, size, "%s", found ? value : (def ? def : ""));
    return (int)strlen(ret);
}

/* A null key removes the section, a null value removes the key. */
long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *file)
{
    char **lines;
    int n = read_lines(file, &lines), i, in = 0, done = 0;
    FILE *f;
    char *tmp = malloc(strlen(file) + 5);
    sprintf(tmp, "%s.tmp", file);
    if (!(f = fopen(tmp, "w"))) { free(tmp); return 0; }
    for (i = 0; i < n; i++) {
        int s = section_line(lines[i], section);
        if (s) {
            if (in && !done && key && val) { fprintf(f, "%s=%s\n", key, val); done = 1; }
            in = s > 0;
            if (in && !key) continue;
        } else if (in && (!key || key_line(lines[i], key, NULL, 0))) {
            if (key && val && !done) { fprintf(f, "%s=%s\n", key, val); done = 1; }
            continue;
        }
        fprintf(f, "%s\n", lines[i]);
    }
    if (key && val && !done) {
        if (!in) fprintf(f, "[%s]\n", section);
        fprintf(f, "%s=%s\n", key, val);
    }
    for (i = 0; i < n; i++) free(lines[i]);
    free(lines);
    fclose(f);
    i = rename(tmp, file) == 0;
    free(tmp);
    return i;
}
