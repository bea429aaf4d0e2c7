/* Stand-in for KERNEL32.DLL's private-profile calls (GetPrivateProfileString,
 * WritePrivateProfileString) on Linux. Paths arrive in Windows form: backslashes become
 * slashes. A missing file, section or key gives the default, as on Windows. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

#define LINE 1024

static void unix_path(const char *in, char *out, size_t n)
{
    size_t i;
    for (i = 0; in[i] && i + 1 < n; i++)
        out[i] = in[i] == '\\' ? '/' : in[i];
    out[i] = 0;
}

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* "[name]" gives name, else NULL. */
static char *section_of(char *line)
{
    char *s = trim(line), *e;
    if (*s != '[' || !(e = strchr(s, ']'))) return NULL;
    *e = 0;
    return trim(s + 1);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    char path[LINE], line[LINE], *name, *eq;
    int in = 0;
    FILE *f;
    const char *val = def ? def : "";
    char found[LINE];

    unix_path(file, path, sizeof path);
    if ((f = fopen(path, "r"))) {
        while (fgets(line, sizeof line, f)) {
            char copy[LINE];
            strcpy(copy, line);
            if ((name = section_of(copy))) { in = strcasecmp(name, section) == 0; continue; }
            if (!in || !(eq = strchr(line, '='))) continue;
            *eq = 0;
            if (strcasecmp(trim(line), key) == 0) {
                snprintf(found, sizeof found, "%s", trim(eq + 1));
                val = found;
                break;
            }
        }
        fclose(f);
    }
    if (size <= 0) return 0;
    snprintf(ret, size, "%s", val);
    return (int)strlen(ret);
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    char path[LINE], line[LINE], *name, *eq, *out = NULL;
    size_t len = 0;
    int in = 0, done = 0;
    FILE *f, *mem = open_memstream(&out, &len);

    unix_path(file, path, sizeof path);
    if ((f = fopen(path, "r"))) {
        while (fgets(line, sizeof line, f)) {
            char copy[LINE];
            strcpy(copy, line);
            if ((name = section_of(copy))) {
                if (in && !done) { fprintf(mem, "%s=%s\n", key, value); done = 1; }
                in = strcasecmp(name, section) == 0;
            } else if (in && !done && (eq = strchr(copy, '='))) {
                *eq = 0;
                if (strcasecmp(trim(copy), key) == 0) { fprintf(mem, "%s=%s\n", key, value); done = 1; continue; }
            }
            fputs(line, mem);
        }
        fclose(f);
    }
    if (!done) {
        if (!in) fprintf(mem, "[%s]\n", section);
        fprintf(mem, "%s=%s\n", key, value);
    }
    fclose(mem);
    if (!(f = fopen(path, "w"))) { free(out); return 0; }
    fwrite(out, 1, len, f);
    fclose(f);
    free(out);
    return 1;
}
