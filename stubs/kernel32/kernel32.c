/*
 * Stand-in for the Windows kernel32 functions GetSystemDefaultLCID,
 * GetPrivateProfileStringW and WritePrivateProfileString, for runs under
 * Mono on Linux; loaded with LD_PRELOAD=<dir>/libkernel32.so and found with
 * LD_LIBRARY_PATH=<dir>. Both are needed: Mono's /etc/mono/config maps
 * "kernel32.dll" (any case) to "__Internal", the symbols already in the
 * process, which only the preload provides; "kernel32" without ".dll" is
 * looked up as a file, libkernel32.so.
 *
 * Build: gcc -shared -fPIC -O2 -o <dir>/libkernel32.so stubs/kernel32/kernel32.c
 *
 * INI files are read and written as UTF-8 text (a UTF-8 BOM is skipped, LF
 * and CRLF line ends both work). Section and key names ignore ASCII case;
 * the first occurrence of a section counts. File names may use '\' as the
 * separator: it is turned into '/' before the file is opened.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Growable byte buffer, always NUL-terminated once something was added. */
struct buf {
    char *p;
    size_t n, cap;
    int failed;
};

static void buf_add(struct buf *b, const char *s, size_t n)
{
    if (b->failed)
        return;
    if (b->n + n + 1 > b->cap) {
        size_t cap = (b->n + n + 1) * 2;
        char *p = realloc(b->p, cap);
        if (!p) {
            b->failed = 1;
            return;
        }
        b->p = p;
        b->cap = cap;
    }
    memcpy(b->p + b->n, s, n);
    b->n += n;
    b->p[b->n] = '\0';
}

/* fopen() a Windows-style path, with every '\' turned into '/'. */
static FILE *open_path(const char *path, const char *mode)
{
    size_t n = strlen(path);
    char *copy = malloc(n + 1), *c;
    FILE *f;

    if (!copy)
        return NULL;
    memcpy(copy, path, n + 1);
    for (c = copy; *c; c++)
        if (*c == '\\')
            *c = '/';
    f = fopen(copy, mode);
    free(copy);
    return f;
}

/* Append the whole file to b; a file that cannot be opened adds nothing. */
static void read_file(const char *path, struct buf *b)
{
    char chunk[4096];
    size_t n;
    FILE *f = open_path(path, "rb");

    if (!f)
        return;
    while ((n = fread(chunk, 1, sizeof chunk, f)) > 0)
        buf_add(b, chunk, n);
    fclose(f);
}

/* UTF-16 string to a new UTF-8 string; NULL stays NULL. */
static char *from_utf16(const uint16_t *s)
{
    struct buf b = { 0 };

    if (!s)
        return NULL;
    buf_add(&b, "", 0);
    for (; *s; s++) {
        static const unsigned char lead[] = { 0, 0, 0xC0, 0xE0, 0xF0 };
        uint32_t c = *s;
        char u[4];
        size_t n, i;

        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00u);
        else if (c >= 0xD800 && c < 0xE000) /* lone surrogate */
            c = 0xFFFD;
        n = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
        for (i = n - 1; i > 0; i--, c >>= 6)
            u[i] = (char)(0x80 | (c & 0x3F));
        u[0] = (char)(lead[n] | c);
        buf_add(&b, u, n);
    }
    if (b.failed) {
        free(b.p);
        return NULL;
    }
    return b.p;
}

/*
 * n bytes of UTF-8 (may hold NULs) to UTF-16 in out, which needs room for n
 * units; returns the number of units. A byte that does not start a valid
 * sequence is taken as Latin-1.
 */
static size_t to_utf16(const unsigned char *s, size_t n, uint16_t *out)
{
    size_t i = 0, k = 0;

    while (i < n) {
        uint32_t c = s[i], v;
        size_t len = 1, j;

        if (c >= 0xC2 && c <= 0xDF)
            len = 2;
        else if (c >= 0xE0 && c <= 0xEF)
            len = 3;
        else if (c >= 0xF0 && c <= 0xF4)
            len = 4;
        if (len > 1) {
            v = c & (0x7Fu >> len);
            for (j = 1; j < len && i + j < n && (s[i + j] & 0xC0) == 0x80; j++)
                v = v << 6 | (s[i + j] & 0x3F);
            if (j == len && v >= (len == 2 ? 0x80u : len == 3 ? 0x800u : 0x10000u)
                && v <= 0x10FFFF && !(v >= 0xD800 && v < 0xE000))
                c = v;
            else
                len = 1;
        }
        i += len;
        if (c >= 0x10000) {
            out[k++] = (uint16_t)(0xD800 | (c - 0x10000) >> 10);
            out[k++] = (uint16_t)(0xDC00 | (c & 0x3FF));
        } else {
            out[k++] = (uint16_t)c;
        }
    }
    return k;
}

static int lower(char c)
{
    return c >= 'A' && c <= 'Z' ? c - 'A' + 'a' : c;
}

/* Case-insensitive (ASCII) comparison of the ranges [a, a+an) and [b, b+bn). */
static int same(const char *a, size_t an, const char *b, size_t bn)
{
    size_t i;

    for (i = 0; an == bn && i < an; i++)
        if (lower(a[i]) != lower(b[i]))
            return 0;
    return an == bn;
}

static int is_space(char c)
{
    return c == ' ' || c == '\t' || c == '\r' || c == '\v' || c == '\f';
}

static void trim(const char **s, const char **e)
{
    while (*s < *e && is_space(**s))
        (*s)++;
    while (*e > *s && is_space((*e)[-1]))
        (*e)--;
}

/* One parsed line: a section header, a key=value pair or anything else. */
enum { OTHER, SECTION, KEY };
struct line {
    const char *name, *name_end, *val, *val_end;
};

/* Parse the line [s, e) (without its '\n'); returns OTHER, SECTION or KEY. */
static int parse_line(const char *s, const char *e, struct line *l)
{
    const char *eq;

    trim(&s, &e);
    if (s < e && *s == '[') {
        l->name = s + 1;
        l->name_end = memchr(s, ']', (size_t)(e - s));
        if (!l->name_end)
            l->name_end = e;
        trim(&l->name, &l->name_end);
        return SECTION;
    }
    if (s == e || *s == ';' || *s == '#' || (eq = memchr(s, '=', (size_t)(e - s))) == NULL || eq == s)
        return OTHER;
    l->name = s;
    l->name_end = eq;
    l->val = eq + 1;
    l->val_end = e;
    trim(&l->name, &l->name_end);
    trim(&l->val, &l->val_end);
    /* Windows drops quotes that enclose the whole value. */
    if (l->val_end - l->val >= 2 && (*l->val == '"' || *l->val == '\'') && l->val_end[-1] == *l->val) {
        l->val++;
        l->val_end--;
    }
    return KEY;
}

/* End of the line starting at p (its '\n' or end); *next is the following line. */
static const char *line_end(const char *p, const char *end, const char **next)
{
    const char *e = memchr(p, '\n', (size_t)(end - p));

    *next = e ? e + 1 : end;
    return e ? e : end;
}

static const char *skip_bom(const char *p, const char *end)
{
    return end - p >= 3 && !memcmp(p, "\xEF\xBB\xBF", 3) ? p + 3 : p;
}

/* Is [s, e) already one of the NUL-separated names in list? */
static int listed(const struct buf *list, const char *s, const char *e)
{
    size_t i = 0;

    while (i < list->n) {
        size_t n = strlen(list->p + i);
        if (same(list->p + i, n, s, (size_t)(e - s)))
            return 1;
        i += n + 1;
    }
    return 0;
}

/* Append [s, e) and a NUL to a NUL-separated list (an empty name would end it). */
static void add_name(struct buf *list, const char *s, const char *e)
{
    if (e > s) {
        buf_add(list, s, (size_t)(e - s));
        buf_add(list, "", 1);
    }
}

/*
 * Put into out what a lookup of sec/key in text yields: the section list
 * (sec NULL), the key list of sec (key NULL) or the value. Returns 0 when a
 * value was asked for and not found.
 */
static int lookup(const char *text, size_t n, const char *sec, const char *key, struct buf *out)
{
    const char *end = text + n, *p, *next;
    struct line l;
    int inside = 0, kind;

    for (p = skip_bom(text, end); p < end; p = next) {
        kind = parse_line(p, line_end(p, end, &next), &l);
        if (kind == SECTION && !sec) {
            if (!listed(out, l.name, l.name_end))
                add_name(out, l.name, l.name_end);
        } else if (kind == SECTION) {
            if (inside)
                break;
            inside = same(l.name, (size_t)(l.name_end - l.name), sec, strlen(sec));
        } else if (kind == KEY && inside && !key) {
            add_name(out, l.name, l.name_end);
        } else if (kind == KEY && inside
                   && same(l.name, (size_t)(l.name_end - l.name), key, strlen(key))) {
            buf_add(out, l.val, (size_t)(l.val_end - l.val));
            return 1;
        }
    }
    return !sec || !key;
}

uint32_t GetSystemDefaultLCID(void)
{
    return 1033; /* en-US */
}

int GetPrivateProfileStringW(const uint16_t *app, const uint16_t *key, const uint16_t *def,
                             uint16_t *ret, int size, const uint16_t *file)
{
    char *sec = from_utf16(app), *k = from_utf16(key), *path = from_utf16(file), *d;
    struct buf text = { 0 }, out = { 0 };
    uint16_t *w = NULL;
    size_t len = 0, max = size > 0 ? (size_t)size : 0;
    int list = !app || !key;

    if (max > 0) {
        if (path)
            read_file(path, &text);
        if (!lookup(text.p ? text.p : "", text.failed ? 0 : text.n, sec, k, &out)) {
            out.n = 0;
            if ((d = from_utf16(def)) != NULL)
                buf_add(&out, d, strlen(d));
            free(d);
        }
        buf_add(&out, "", 0);
        if (!out.failed && (w = malloc((out.n + 1) * sizeof *w)) != NULL)
            len = to_utf16((const unsigned char *)out.p, out.n, w);
        if (len + 1 > max) { /* too long: cut to end in one NUL, or two for a list */
            len = list && max >= 2 ? max - 2 : max - 1;
            ret[max - 1] = 0;
        }
        if (len)
            memcpy(ret, w, len * sizeof *w);
        ret[len] = 0;
    }
    free(w);
    free(out.p);
    free(text.p);
    free(path);
    free(k);
    free(sec);
    return (int)len;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value,
                              const char *file)
{
    struct buf text = { 0 }, out = { 0 };
    const char *start, *p, *end, *next, *e, *eol = "\n", *ins = NULL, *repl = NULL, *repl_end = NULL;
    struct line l;
    int inside = 0, kind, ok;
    FILE *f;

    if (!section || !key || !value || !file)
        return 0;
    read_file(file, &text);
    buf_add(&text, "", 0);
    if (text.failed) {
        free(text.p);
        return 0;
    }
    end = text.p + text.n;
    e = memchr(text.p, '\n', text.n);
    if (e && e > text.p && e[-1] == '\r')
        eol = "\r\n";
    start = skip_bom(text.p, end);
    for (p = start; p < end; p = next) {
        e = line_end(p, end, &next);
        kind = parse_line(p, e, &l);
        if (kind == SECTION && inside)
            break;
        if (kind == SECTION && same(l.name, (size_t)(l.name_end - l.name), section, strlen(section))) {
            inside = 1;
            ins = next;
        } else if (kind == KEY && inside) {
            if (same(l.name, (size_t)(l.name_end - l.name), key, strlen(key))) {
                repl = p;
                repl_end = e > p && e[-1] == '\r' ? e - 1 : e; /* keep the line's own end */
                break;
            }
            ins = next;
        }
    }
    if (repl) { /* replace the line in place */
        buf_add(&out, text.p, (size_t)(repl - text.p));
        ins = repl_end;
    } else if (ins) { /* add after the last key of the section */
        buf_add(&out, text.p, (size_t)(ins - text.p));
        if (ins > text.p && ins[-1] != '\n')
            buf_add(&out, eol, strlen(eol));
    } else { /* add the section at the end of the file */
        buf_add(&out, text.p, text.n);
        if (end > start && end[-1] != '\n')
            buf_add(&out, eol, strlen(eol));
        buf_add(&out, "[", 1);
        buf_add(&out, section, strlen(section));
        buf_add(&out, "]", 1);
        buf_add(&out, eol, strlen(eol));
        ins = end;
    }
    buf_add(&out, key, strlen(key));
    buf_add(&out, "=", 1);
    buf_add(&out, value, strlen(value));
    if (!repl)
        buf_add(&out, eol, strlen(eol));
    buf_add(&out, ins, (size_t)(end - ins));

    ok = !out.failed && (f = open_path(file, "wb")) != NULL;
    if (ok) {
        ok = fwrite(out.p, 1, out.n, f) == out.n;
        ok = fclose(f) == 0 && ok;
    }
    free(out.p);
    free(text.p);
    return ok;
}
