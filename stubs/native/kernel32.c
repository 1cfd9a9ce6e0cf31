/* Stand-in for Windows kernel32's INI profile functions (GetPrivateProfileString, GetPrivateProfileSection,
 * WritePrivateProfileString) that IniHelper calls, for Linux. Strings are UTF-8, which is what .NET passes
 * on Unix for CharSet.Ansi and CharSet.Auto; sizes and return values count bytes. As on Windows: section
 * and key names match without regard to case (ASCII letters), names and values are trimmed, quotes around
 * a value are dropped, lines starting with ';' are comments, lists end with a double NUL, a cut list
 * returns nSize - 2 and a cut value nSize - 1, a null key deletes the section, a null value deletes the
 * key, and writing creates the file. The test project builds it with gcc as libkernel32.so and
 * libkernel32.dll.so, the names .NET probes on Linux for "kernel32" and "kernel32.dll". */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { char *raw, *name, *value; int kind; } line_t; /* kind: 0 blank or comment, 1 [section], 2 key */
typedef struct { char *buf; line_t *l; int n, bom, crlf, exists; } ini_t;

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    for (e = s + strlen(s); e > s && isspace((unsigned char)e[-1]); ) *--e = 0;
    return s;
}

/* Reads the file into lines; raw keeps each line as written, a second copy is cut into name and value. */
static void load(ini_t *f, const char *path)
{
    FILE *fp = fopen(path, "rb");
    long size = 0;
    char *a, *b;
    memset(f, 0, sizeof *f);
    if (fp && fseek(fp, 0, SEEK_END) == 0 && (size = ftell(fp)) > 0) rewind(fp); else size = 0;
    f->buf = malloc(2 * size + 2);
    if (fp) { size = (long)fread(f->buf, 1, size, fp); fclose(fp); f->exists = 1; }
    a = f->buf;
    a[size] = 0;
    if ((f->bom = size >= 3 && !memcmp(a, "\xEF\xBB\xBF", 3))) a += 3;
    f->crlf = !strchr(a, '\n') || strstr(a, "\r\n");
    b = f->buf + size + 1;
    memcpy(b, a, strlen(a) + 1);
    f->l = calloc(size + 1, sizeof(line_t));
    while (*a) {
        char *nl = strchr(a, '\n'), *s;
        size_t d = nl ? (size_t)(nl - a) : strlen(a);
        line_t *l = &f->l[f->n++];
        a[d] = b[d] = 0;
        if (d && a[d - 1] == '\r') a[d - 1] = b[d - 1] = 0;
        l->raw = a;
        s = trim(b);
        if (*s == '[') {
            if ((l->name = strchr(s, ']'))) *l->name = 0;
            l->name = trim(s + 1);
            l->kind = 1;
        } else if (*s && *s != ';') {
            char *eq = strchr(s, '=');
            l->value = eq ? (*eq = 0, trim(eq + 1)) : s + strlen(s);
            l->name = trim(s);
            l->kind = 2;
        }
        if (!nl) break;
        a += d + 1;
        b += d + 1;
    }
}

static void unload(ini_t *f) { free(f->l); free(f->buf); }

/* Index of the section's header line, or -1; *end gets the index of the next section (or n). */
static int find_section(ini_t *f, const char *sec, int *end)
{
    int i, j;
    for (i = 0; i < f->n; i++)
        if (f->l[i].kind == 1 && !strcasecmp(f->l[i].name, sec)) {
            for (j = i + 1; j < f->n && f->l[j].kind != 1; j++) ;
            *end = j;
            return i;
        }
    return -1;
}

static int find_key(ini_t *f, int start, int end, const char *key)
{
    int i;
    for (i = start + 1; i < end; i++)
        if (f->l[i].kind == 2 && !strcasecmp(f->l[i].name, key)) return i;
    return -1;
}

/* Adds one string (a, then b when given) to a NUL-separated list that grows as needed. */
static void list_add(char **list, size_t *len, size_t *cap, const char *a, const char *b)
{
    size_t need = strlen(a) + (b ? strlen(b) + 1 : 0) + 2;
    if (*len + need > *cap) *list = realloc(*list, *cap = 2 * (*len + need));
    *len += sprintf(*list + *len, b ? "%s=%s" : "%s", a, b) + 1;
}

/* Copies a list with its final NUL; one that does not fit is cut and ends in two NULs, returning nSize - 2. */
static unsigned copy_list(char *list, size_t len, char *out, unsigned n)
{
    if (n == 0) { free(list); return 0; }
    if (len + 1 <= n) {
        if (len) memcpy(out, list, len);
        out[len] = 0;
    } else {
        len = n < 2 ? 0 : n - 2;
        memcpy(out, list, len);
        out[len] = 0;
        if (n >= 2) out[n - 1] = 0;
    }
    free(list);
    return (unsigned)len;
}

/* Section names (section null), key names of a section (key null), or one value, else the default with
 * its trailing blanks cut. Returns the bytes copied without the terminating NUL. */
unsigned GetPrivateProfileString(const char *sec, const char *key, const char *def, char *out, unsigned n, const char *path)
{
    ini_t f;
    int i, start, end = 0;
    char *list = NULL, *v = NULL, *d;
    size_t len = 0, cap = 0;
    load(&f, path);
    start = sec ? find_section(&f, sec, &end) : 0;
    if (!sec || !key) {
        for (i = sec ? start + 1 : 0; sec ? start >= 0 && i < end : i < f.n; i++)
            if (f.l[i].kind == (sec ? 2 : 1)) list_add(&list, &len, &cap, f.l[i].name, NULL);
        unload(&f);
        return copy_list(list, len, out, n);
    }
    if (start >= 0 && (i = find_key(&f, start, end, key)) >= 0) {
        v = f.l[i].value;
        len = strlen(v);
        if (len >= 2 && (v[0] == '"' || v[0] == '\'') && v[len - 1] == v[0]) v[--len] = 0, v++, len--;
        v = strdup(v);
    } else {
        d = strdup(def ? def : "");
        for (len = strlen(d); len && d[len - 1] == ' '; ) d[--len] = 0;
        v = d;
    }
    unload(&f);
    if (n == 0) { free(v); return 0; }
    if (len >= n) len = n - 1;
    memcpy(out, v, len);
    out[len] = 0;
    free(v);
    return (unsigned)len;
}

/* The section's "key=value" lines, NUL-separated, in the list layout above. */
unsigned GetPrivateProfileSection(const char *sec, char *out, unsigned n, const char *path)
{
    ini_t f;
    int i, start, end = 0;
    char *list = NULL;
    size_t len = 0, cap = 0;
    load(&f, path);
    start = find_section(&f, sec, &end);
    for (i = start + 1; start >= 0 && i < end; i++)
        if (f.l[i].kind == 2) list_add(&list, &len, &cap, f.l[i].name, f.l[i].value);
    unload(&f);
    return copy_list(list, len, out, n);
}

/* Writes the lines, leaving out [from, to) and putting t1 and t2 (when given) before line at. */
static int save(ini_t *f, const char *path, int from, int to, int at, const char *t1, const char *t2)
{
    const char *eol = f->crlf ? "\r\n" : "\n";
    FILE *fp = fopen(path, "wb");
    int i;
    if (!fp) return 0;
    if (f->bom) fputs("\xEF\xBB\xBF", fp);
    for (i = 0; i <= f->n; i++) {
        if (i == at) {
            if (t1) fprintf(fp, "%s%s", t1, eol);
            if (t2) fprintf(fp, "%s%s", t2, eol);
        }
        if (i < f->n && (i < from || i >= to)) fprintf(fp, "%s%s", f->l[i].raw, eol);
    }
    return fclose(fp) == 0;
}

/* Sets key=value in the section, adding the section or key when missing; a null value deletes the key,
 * a null key deletes the whole section. Returns nonzero on success. */
int WritePrivateProfileString(const char *sec, const char *key, const char *value, const char *path)
{
    ini_t f;
    int ok = 1, i = -1, start, end = 0;
    char *kv = NULL, *hdr = NULL;
    if (!sec) return 0;
    load(&f, path);
    start = find_section(&f, sec, &end);
    if (start >= 0 && key) i = find_key(&f, start, end, key);
    if (!key || !value) {
        if (!key && start >= 0) ok = save(&f, path, start, end, -1, NULL, NULL);
        else if (i >= 0) ok = save(&f, path, i, i + 1, -1, NULL, NULL);
    } else {
        kv = malloc(strlen(key) + strlen(value) + 2);
        sprintf(kv, "%s=%s", key, value);
        if (i >= 0) ok = save(&f, path, i, i + 1, i, kv, NULL);
        else if (start >= 0) {
            for (i = end; i > start + 1 && f.l[i - 1].kind == 0; i--) ;
            ok = save(&f, path, -1, -1, i, kv, NULL);
        } else {
            hdr = malloc(strlen(sec) + 3);
            sprintf(hdr, "[%s]", sec);
            ok = save(&f, path, -1, -1, f.n, hdr, kv);
        }
    }
    free(kv);
    free(hdr);
    unload(&f);
    return ok;
}
