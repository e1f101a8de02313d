/*
 * Stand-in for the few Windows kernel32.dll calls ToolsHelper makes, for running under Mono off
 * Windows (ToolsHelper.dll.config maps each call here with a dllmap/dllentry):
 *   GetPrivateProfileString / WritePrivateProfileString - read and write real ini files
 *     ([section] lines and key=value lines, names compared without case, CRLF written);
 *   GetVolumeInformation - the serial number of the volume holding the path, from statvfs
 *     f_fsid, or from /etc/machine-id when the file system gives none.
 * Paths may be Windows paths: backslashes are read as '/', and a drive root ("C:\") means "/".
 * Strings are the ANSI (char) forms.
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/statvfs.h>

typedef struct
{
    char **items;
    int count;
} Lines;

static char *unix_path(const char *path)
{
    char *p = strdup(path ? path : "");
    for (char *c = p; *c; c++)
    {
        if (*c == '\\')
        {
            *c = '/';
        }
    }
    return p;
}

static char *trim(char *s)
{
    while (*s && isspace((unsigned char)*s))
    {
        s++;
    }
    size_t n = strlen(s);
    while (n > 0 && isspace((unsigned char)s[n - 1]))
    {
        s[--n] = '\0';
    }
    return s;
}

static void lines_add(Lines *lines, const char *text)
{
    lines->items = realloc(lines->items, sizeof(char *) * (lines->count + 1));
    lines->items[lines->count++] = strdup(text);
}

static void lines_insert(Lines *lines, int at, const char *text)
{
    lines_add(lines, text);
    char *added = lines->items[lines->count - 1];
    memmove(&lines->items[at + 1], &lines->items[at], sizeof(char *) * (lines->count - 1 - at));
    lines->items[at] = added;
}

static void lines_remove(Lines *lines, int at)
{
    free(lines->items[at]);
    memmove(&lines->items[at], &lines->items[at + 1], sizeof(char *) * (lines->count - 1 - at));
    lines->count--;
}

static void lines_free(Lines *lines)
{
    for (int i = 0; i < lines->count; i++)
    {
        free(lines->items[i]);
    }
    free(lines->items);
    lines->items = NULL;
    lines->count = 0;
}

/* Reads the file into lines without their line ends; 0 when it cannot be opened. */
static int read_lines(const char *path, Lines *lines)
{
    char *p = unix_path(path);
    FILE *f = fopen(p, "rb");
    free(p);
    if (!f)
    {
        return 0;
    }
    char *line = NULL;
    size_t cap = 0;
    ssize_t len;
    while ((len = getline(&line, &cap, f)) >= 0)
    {
        while (len > 0 && (line[len - 1] == '\n' || line[len - 1] == '\r'))
        {
            line[--len] = '\0';
        }
        lines_add(lines, line);
    }
    free(line);
    fclose(f);
    return 1;
}

static int write_lines(const char *path, const Lines *lines)
{
    char *p = unix_path(path);
    FILE *f = fopen(p, "wb");
    free(p);
    if (!f)
    {
        return 0;
    }
    for (int i = 0; i < lines->count; i++)
    {
        fprintf(f, "%s\r\n", lines->items[i]);
    }
    return fclose(f) == 0;
}

/* The section name of a "[name]" line (in buf), or NULL for any other line. */
static char *section_of(const char *line, char *buf, size_t size)
{
    snprintf(buf, size, "%s", line);
    char *s = trim(buf);
    if (*s != '[')
    {
        return NULL;
    }
    char *end = strchr(s, ']');
    if (end)
    {
        *end = '\0';
    }
    return trim(s + 1);
}

/* The key of a "key=value" line (in buf, value in *value), or NULL for any other line. */
static char *key_of(const char *line, char *buf, size_t size, char **value)
{
    snprintf(buf, size, "%s", line);
    char *eq = strchr(buf, '=');
    char *s = trim(buf);
    if (!eq || *s == ';' || *s == '[')
    {
        return NULL;
    }
    *eq = '\0';
    if (value)
    {
        *value = trim(eq + 1);
    }
    return trim(s);
}

static int find_section(const Lines *lines, const char *section)
{
    char buf[8192];
    for (int i = 0; i < lines->count; i++)
    {
        char *name = section_of(lines->items[i], buf, sizeof buf);
        if (name && strcasecmp(name, section) == 0)
        {
            return i;
        }
    }
    return -1;
}

/* The line after the last line of the section that starts at line start. */
static int section_end(const Lines *lines, int start)
{
    char buf[8192];
    int end = start + 1;
    while (end < lines->count && !section_of(lines->items[end], buf, sizeof buf))
    {
        end++;
    }
    return end;
}

/* Copies text into the caller's buffer, cut to size - 1; returns the length copied. */
static uint32_t copy_out(char *out, uint32_t size, const char *text)
{
    size_t n = strlen(text);
    if (n > size - 1)
    {
        n = size - 1;
    }
    memcpy(out, text, n);
    out[n] = '\0';
    return (uint32_t)n;
}

/* Appends a name to a list of NUL-ended names that ends with one more NUL. */
static uint32_t add_name(char *out, uint32_t size, uint32_t used, const char *name)
{
    if (used + 2 > size)
    {
        return used; /* the list is already cut to fit */
    }
    size_t n = strlen(name);
    if (used + n + 2 > size)
    {
        n = size >= used + 2 ? size - used - 2 : 0;
    }
    memcpy(out + used, name, n);
    used += (uint32_t)n;
    out[used] = '\0';
    out[used + 1] = '\0';
    return used + 1;
}

/* The line of key between a section's header (start) and its end, or -1; value, if given, gets its value. */
static int find_key(const Lines *lines, int start, int end, const char *key, char *buf, size_t size, char **value)
{
    for (int i = start + 1; start >= 0 && i < end; i++)
    {
        char *name = key_of(lines->items[i], buf, size, value);
        if (name && strcasecmp(name, key) == 0)
        {
            return i;
        }
    }
    return -1;
}

uint32_t GetPrivateProfileString(const char *section, const char *key, const char *def,
                                 char *out, uint32_t size, const char *path)
{
    if (!out || size == 0)
    {
        return 0;
    }
    out[0] = '\0';
    Lines lines = { NULL, 0 };
    read_lines(path, &lines);
    char buf[8192];
    uint32_t result;
    if (!section)
    {
        uint32_t used = 0;
        for (int i = 0; i < lines.count && size >= 2; i++)
        {
            char *name = section_of(lines.items[i], buf, sizeof buf);
            if (name)
            {
                used = add_name(out, size, used, name);
            }
        }
        result = used;
    }
    else
    {
        int start = find_section(&lines, section);
        int end = start >= 0 ? section_end(&lines, start) : -1;
        if (!key)
        {
            uint32_t used = 0;
            for (int i = start + 1; start >= 0 && i < end && size >= 2; i++)
            {
                char *name = key_of(lines.items[i], buf, sizeof buf, NULL);
                if (name)
                {
                    used = add_name(out, size, used, name);
                }
            }
            result = used;
        }
        else
        {
            const char *found = NULL;
            char *value = NULL;
            if (find_key(&lines, start, end, key, buf, sizeof buf, &value) >= 0)
            {
                size_t n = strlen(value);
                if (n >= 2 && (value[0] == '"' || value[0] == '\'') && value[n - 1] == value[0])
                {
                    value[n - 1] = '\0';
                    value++;
                }
                found = value;
            }
            if (!found)
            {
                char *d = strdup(def ? def : "");
                size_t n = strlen(d);
                while (n > 0 && d[n - 1] == ' ')
                {
                    d[--n] = '\0';
                }
                result = copy_out(out, size, d);
                free(d);
            }
            else
            {
                result = copy_out(out, size, found);
            }
        }
    }
    lines_free(&lines);
    return result;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    if (!section)
    {
        return 0;
    }
    Lines lines = { NULL, 0 };
    read_lines(path, &lines);
    int start = find_section(&lines, section);
    char buf[8192];
    if (!key)
    {
        if (start >= 0)
        {
            int end = section_end(&lines, start);
            while (end-- > start)
            {
                lines_remove(&lines, start);
            }
        }
    }
    else
    {
        size_t n = strlen(key) + (value ? strlen(value) : 0) + 2;
        char *entry = malloc(n);
        snprintf(entry, n, "%s=%s", key, value ? value : "");
        if (start < 0)
        {
            if (value)
            {
                size_t m = strlen(section) + 3;
                char *header = malloc(m);
                snprintf(header, m, "[%s]", section);
                lines_add(&lines, header);
                lines_add(&lines, entry);
                free(header);
            }
        }
        else
        {
            int end = section_end(&lines, start);
            int at = find_key(&lines, start, end, key, buf, sizeof buf, NULL);
            if (at >= 0 && !value)
            {
                lines_remove(&lines, at);
            }
            else if (at >= 0)
            {
                free(lines.items[at]);
                lines.items[at] = strdup(entry);
            }
            else if (value)
            {
                /* after the section's last entry, before any blank lines that end it */
                while (end > start + 1 && trim((snprintf(buf, sizeof buf, "%s", lines.items[end - 1]), buf))[0] == '\0')
                {
                    end--;
                }
                lines_insert(&lines, end, entry);
            }
        }
        free(entry);
    }
    int ok = write_lines(path, &lines);
    lines_free(&lines);
    return ok;
}

int GetVolumeInformation(const char *root, char *volumeName, uint32_t volumeNameSize,
                         uint32_t *serial, uint32_t *maxComponentLength, uint32_t *flags,
                         char *fileSystemName, uint32_t fileSystemNameSize)
{
    char *p = unix_path(root);
    const char *dir = p;
    if (p[0] == '\0' || (isalpha((unsigned char)p[0]) && p[1] == ':'))
    {
        dir = "/";
    }
    struct statvfs st;
    int ok = statvfs(dir, &st) == 0;
    free(p);
    if (!ok)
    {
        return 0;
    }
    uint64_t fsid = (uint64_t)st.f_fsid;
    uint32_t id = (uint32_t)(fsid ^ (fsid >> 32));
    if (id == 0)
    {
        FILE *f = fopen("/etc/machine-id", "r");
        char hex[9] = { 0 };
        if (f)
        {
            if (fread(hex, 1, 8, f) == 8)
            {
                id = (uint32_t)strtoul(hex, NULL, 16);
            }
            fclose(f);
        }
    }
    if (serial)
    {
        *serial = id;
    }
    if (maxComponentLength)
    {
        *maxComponentLength = (uint32_t)st.f_namemax;
    }
    if (flags)
    {
        *flags = 0;
    }
    if (volumeName && volumeNameSize > 0)
    {
        volumeName[0] = '\0';
    }
    if (fileSystemName && fileSystemNameSize > 0)
    {
        fileSystemName[0] = '\0';
    }
    return 1;
}
