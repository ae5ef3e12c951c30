/*
 * Stand-in for the Windows profile (ini file) functions of KERNEL32.DLL that
 * Valvavel.Core's Atoms/NativeMethods.cs imports: GetPrivateProfileInt,
 * GetPrivateProfileSection, GetPrivateProfileSectionNames, GetPrivateProfileString,
 * WritePrivateProfileSection and WritePrivateProfileString.
 * Mono loads this library in place of KERNEL32 through the dllmap in Valvavel.Core.dll.config.
 * It reads and writes real ini files: "[section]" lines, "key=value" lines, ';' comments;
 * section and key names compare case-insensitively as on Windows.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { char *key; char *value; } Entry;            /* key NULL: a line kept as it is */
typedef struct { char *name; Entry *entries; int count, cap; } Section;
typedef struct { Section *sections; int count, cap; } Ini;   /* sections[0]: lines before any [section] */

static char *dupn(const char *s, size_t n) { char *r = malloc(n + 1); memcpy(r, s, n); r[n] = 0; return r; }

static char *trim(char *s)
{
    char *e;
    while (*s && isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

static Section *add_section(Ini *ini, const char *name)
{
    Section *s;
    if (ini->count == ini->cap) { ini->cap = ini->cap ? ini->cap * 2 : 8; ini->sections = realloc(ini->sections, ini->cap * sizeof(Section)); }
    s = &ini->sections[ini->count++];
    s->name = name ? strdup(name) : NULL; s->entries = NULL; s->count = s->cap = 0;
    return s;
}

static void add_entry(Section *s, const char *key, const char *value)
{
    if (s->count == s->cap) { s->cap = s->cap ? s->cap * 2 : 8; s->entries = realloc(s->entries, s->cap * sizeof(Entry)); }
    s->entries[s->count].key = key ? strdup(key) : NULL;
    s->entries[s->count].value = strdup(value);
    s->count++;
}

static void load(Ini *ini, const char *file)
{
    FILE *f = fopen(file, "rb");
    char line[32768];
    Section *cur;
    memset(ini, 0, sizeof(*ini));
    cur = add_section(ini, NULL);
    if (!f) return;
    while (fgets(line, sizeof line, f)) {
        char *t = trim(line), *eq;
        if (*t == '[') {
            char *end = strchr(t, ']');
            if (end) { *end = 0; cur = add_section(ini, trim(t + 1)); continue; }
        }
        if (*t == 0) continue;
        eq = strchr(t, '=');
        if (*t == ';' || !eq) { add_entry(cur, NULL, t); continue; }
        *eq = 0;
        add_entry(cur, trim(t), trim(eq + 1));
    }
    fclose(f);
}

static int save(Ini *ini, const char *file)
{
    FILE *f = fopen(file, "wb");
    int i, j;
    if (!f) return 0;
    for (i = 0; i < ini->count; i++) {
        Section *s = &ini->sections[i];
        if (s->name) fprintf(f, "[%s]\r\n", s->name);
        for (j = 0; j < s->count; j++) {
            if (s->entries[j].key) fprintf(f, "%s=%s\r\n", s->entries[j].key, s->entries[j].value);
            else fprintf(f, "%s\r\n", s->entries[j].value);
        }
    }
    return fclose(f) == 0;
}

static void release(Ini *ini)
{
    int i, j;
    for (i = 0; i < ini->count; i++) {
        Section *s = &ini->sections[i];
        for (j = 0; j < s->count; j++) { free(s->entries[j].key); free(s->entries[j].value); }
        free(s->entries); free(s->name);
    }
    free(ini->sections);
}

static Section *find_section(Ini *ini, const char *name)
{
    int i;
    for (i = 1; i < ini->count; i++)
        if (strcasecmp(ini->sections[i].name, name) == 0) return &ini->sections[i];
    return NULL;
}

static Entry *find_entry(Section *s, const char *key)
{
    int j;
    for (j = 0; j < s->count; j++)
        if (s->entries[j].key && strcasecmp(s->entries[j].key, key) == 0) return &s->entries[j];
    return NULL;
}

/* Copies one string, cut and null-terminated to fit; returns the characters copied. */
static int copy_string(char *buf, int size, const char *value)
{
    int n = (int)strlen(value);
    if (size <= 0) return 0;
    if (n > size - 1) n = size - 1;
    memcpy(buf, value, n); buf[n] = 0;
    return n;
}

/* A list of null-terminated strings ended by a second null; when it doesn't fit, size - 2. */
typedef struct { char *buf; int size, pos, full; } List;

static void list_add(List *l, const char *a, const char *b)
{
    int need = (int)strlen(a) + (b ? 1 + (int)strlen(b) : 0) + 1;
    if (l->full) return;
    if (l->pos + need > l->size - 1) {
        int room = l->size - 2 - l->pos;
        if (room > 0) { char *tmp = malloc(need); sprintf(tmp, b ? "%s=%s" : "%s", a, b); memcpy(l->buf + l->pos, tmp, room); free(tmp); }
        l->pos = l->size - 2;
        l->full = 1;
        return;
    }
    if (b) sprintf(l->buf + l->pos, "%s=%s", a, b); else strcpy(l->buf + l->pos, a);
    l->pos += need;
}

static int list_end(List *l)
{
    if (l->size <= 0) return 0;
    if (l->size == 1) { l->buf[0] = 0; return 0; }
    if (l->full) { l->buf[l->size - 2] = 0; l->buf[l->size - 1] = 0; return l->size - 2; }
    l->buf[l->pos] = 0;
    return l->pos;
}

int GetPrivateProfileString(const char *app, const char *key, const char *def, char *buf, int size, const char *file)
{
    Ini ini; int result, i, j;
    load(&ini, file);
    if (!app || !key) {
        List l = { buf, size, 0, 0 };
        if (!app) { for (i = 1; i < ini.count; i++) list_add(&l, ini.sections[i].name, NULL); }
        else {
            Section *s = find_section(&ini, app);
            if (s) for (j = 0; j < s->count; j++) if (s->entries[j].key) list_add(&l, s->entries[j].key, NULL);
        }
        result = list_end(&l);
    } else {
        Section *s = find_section(&ini, app);
        Entry *e = s ? find_entry(s, key) : NULL;
        const char *value = e ? e->value : (def ? def : "");
        size_t n = strlen(value);
        if (n >= 2 && (value[0] == '"' || value[0] == '\'') && value[n - 1] == value[0]) {
            char *unquoted = dupn(value + 1, n - 2);
            result = copy_string(buf, size, unquoted);
            free(unquoted);
        } else result = copy_string(buf, size, value);
    }
    release(&ini);
    return result;
}

int GetPrivateProfileInt(const char *app, const char *key, int def, const char *file)
{
    char buf[64];
    char *end;
    long v;
    if (GetPrivateProfileString(app, key, "", buf, sizeof buf, file) == 0) return def;
    v = strtol(buf, &end, (buf[0] == '0' && (buf[1] == 'x' || buf[1] == 'X')) ? 16 : 10);
    return end == buf ? 0 : (int)v;
}

int GetPrivateProfileSection(const char *app, char *buf, int size, const char *file)
{
    Ini ini; int j, result;
    List l = { buf, size, 0, 0 };
    Section *s;
    load(&ini, file);
    s = find_section(&ini, app);
    if (s) {
        for (j = 0; j < s->count; j++) {
            if (s->entries[j].key) list_add(&l, s->entries[j].key, s->entries[j].value);
            else if (s->entries[j].value[0] != ';') list_add(&l, s->entries[j].value, NULL);
        }
    }
    result = list_end(&l);
    release(&ini);
    return result;
}

int GetPrivateProfileSectionNames(char *buf, int size, const char *file)
{
    return GetPrivateProfileString(NULL, NULL, "", buf, size, file);
}

unsigned char WritePrivateProfileString(const char *app, const char *key, const char *value, const char *file)
{
    Ini ini; Section *s; int ok, j;
    if (!app) return 0;
    load(&ini, file);
    s = find_section(&ini, app);
    if (!key) {                                   /* delete the whole section */
        if (s) { s->name[0] = 0; s->count = 0; }
    } else if (!value) {                          /* delete the key */
        if (s) for (j = 0; j < s->count; j++)
            if (s->entries[j].key && strcasecmp(s->entries[j].key, key) == 0) {
                free(s->entries[j].key); free(s->entries[j].value);
                memmove(&s->entries[j], &s->entries[j + 1], (s->count - j - 1) * sizeof(Entry));
                s->count--; break;
            }
    } else {
        Entry *e;
        if (!s) s = add_section(&ini, app);
        e = find_entry(s, key);
        if (e) { free(e->value); e->value = strdup(value); } else add_entry(s, key, value);
    }
    /* a deleted section keeps an empty name: leave it out when saving */
    for (j = 1; j < ini.count; j++)
        if (ini.sections[j].name[0] == 0) {
            int k; Section gone = ini.sections[j];
            for (k = 0; k < gone.count; k++) { free(gone.entries[k].key); free(gone.entries[k].value); }
            free(gone.entries); free(gone.name);
            memmove(&ini.sections[j], &ini.sections[j + 1], (ini.count - j - 1) * sizeof(Section));
            ini.count--; j--;
        }
    ok = save(&ini, file);
    release(&ini);
    return (unsigned char)ok;
}

unsigned char WritePrivateProfileSection(const char *app, const char *data, const char *file)
{
    Ini ini; Section *s; int ok, j;
    const char *p;
    if (!app) return 0;
    load(&ini, file);
    s = find_section(&ini, app);
    if (!s) s = add_section(&ini, app);
    for (j = 0; j < s->count; j++) { free(s->entries[j].key); free(s->entries[j].value); }
    s->count = 0;
    for (p = data; p && *p; p += strlen(p) + 1) {  /* "key=value\0key=value\0\0" */
        char *line = strdup(p), *t = trim(line), *eq = strchr(t, '=');
        if (eq && *t != ';') { *eq = 0; add_entry(s, trim(t), trim(eq + 1)); }
        else add_entry(s, NULL, t);
        free(line);
    }
    ok = save(&ini, file);
    release(&ini);
    return (unsigned char)ok;
}
