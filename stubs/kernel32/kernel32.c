/*
 * kernel32 stand-in: what the Evvovio parts call of the Windows kernel32.dll, for machines
 * without Windows. Built with gcc into libkernel32.so (see Evvovio.Legacy/Evvovio.Legacy.csproj)
 * and copied next to the program, where .NET's DllImport probing finds "kernel32".
 *
 * GetPrivateProfileStringW reads a value of an ini file as Windows does: sections and keys are
 * matched ignoring case, the first match wins, blanks around keys and values are cut, one pair of
 * enclosing quotes is removed, lines starting with ';' are comments. A file without a byte order
 * mark is read in the Windows code page 1252, as the legacy program writes it; UTF-8 and UTF-16LE
 * files with a byte order mark are read as such. A missing file or value gives the default.
 * The lists of sections or keys (section or key NULL) are not served: no caller asks for them.
 *
 * SetConsoleCtrlHandler keeps the list of handlers a program registers and removes; this machine
 * has no Windows console, so no console event ever calls them.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef uint16_t wchar16;

static const wchar16 cp1252_80_9f[32] = {
    0x20AC, 0x0081, 0x201A, 0x0192, 0x201E, 0x2026, 0x2020, 0x2021, 0x02C6, 0x2030, 0x0160, 0x2039, 0x0152, 0x008D, 0x017D, 0x008F,
    0x0090, 0x2018, 0x2019, 0x201C, 0x201D, 0x2022, 0x2013, 0x2014, 0x02DC, 0x2122, 0x0161, 0x203A, 0x0153, 0x009D, 0x017E, 0x0178};

/* UTF-16 path to UTF-8, for fopen. */
static char *path_to_utf8(const wchar16 *s)
{
    size_t n = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = (char)(0xC0 | c >> 6); *o++ = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { *o++ = (char)(0xE0 | c >> 12); *o++ = (char)(0x80 | (c >> 6 & 0x3F)); *o++ = (char)(0x80 | (c & 0x3F)); }
        else { *o++ = (char)(0xF0 | c >> 18); *o++ = (char)(0x80 | (c >> 12 & 0x3F)); *o++ = (char)(0x80 | (c >> 6 & 0x3F)); *o++ = (char)(0x80 | (c & 0x3F)); }
    }
    *o = 0;
    return out;
}

/* The whole file as UTF-16; *len gets the number of characters. NULL if it cannot be read. */
static wchar16 *read_file(const wchar16 *path, size_t *len)
{
    char *p = path_to_utf8(path);
    FILE *f = fopen(p, "rb");
    free(p);
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *b = malloc(size > 0 ? size : 1);
    size_t n = fread(b, 1, size > 0 ? size : 0, f);
    fclose(f);
    wchar16 *w = malloc((n + 1) * sizeof(wchar16));
    size_t k = 0, i = 0;
    if (n >= 2 && b[0] == 0xFF && b[1] == 0xFE) {
        for (i = 2; i + 1 < n; i += 2) w[k++] = (wchar16)(b[i] | b[i + 1] << 8);
    } else if (n >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) {
        for (i = 3; i < n;) {
            uint32_t c = b[i];
            int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
            c &= extra == 3 ? 0x07 : extra == 2 ? 0x0F : extra == 1 ? 0x1F : 0x7F;
            for (i++; extra > 0 && i < n; extra--, i++) c = c << 6 | (b[i] & 0x3F);
            if (c >= 0x10000) { c -= 0x10000; w[k++] = (wchar16)(0xD800 + (c >> 10)); w[k++] = (wchar16)(0xDC00 + (c & 0x3FF)); }
            else w[k++] = (wchar16)c;
        }
    } else {
        for (i = 0; i < n; i++) w[k++] = b[i] >= 0x80 && b[i] < 0xA0 ? cp1252_80_9f[b[i] - 0x80] : b[i];
    }
    free(b);
    *len = k;
    return w;
}

static int is_blank(wchar16 c) { return c == ' ' || c == '\t'; }

static wchar16 fold(wchar16 c)
{
    if ((c >= 'A' && c <= 'Z') || (c >= 0xC0 && c <= 0xDE && c != 0xD7)) return c + 32;
    return c;
}

/* Does s[from..to) (blanks cut) equal the name, ignoring case? */
static int name_equals(const wchar16 *s, size_t from, size_t to, const wchar16 *name)
{
    while (from < to && is_blank(s[from])) from++;
    while (to > from && is_blank(s[to - 1])) to--;
    size_t i = 0;
    for (; from < to; from++, i++)
        if (!name[i] || fold(s[from]) != fold(name[i])) return 0;
    return name[i] == 0;
}

static uint32_t copy_out(const wchar16 *s, size_t len, wchar16 *ret, uint32_t size)
{
    if (size == 0) return 0;
    if (len > size - 1) len = size - 1;
    for (size_t i = 0; i < len; i++) ret[i] = s[i];
    ret[len] = 0;
    return (uint32_t)len;
}

uint32_t GetPrivateProfileStringW(const wchar16 *section, const wchar16 *key, const wchar16 *def,
                                  wchar16 *ret, uint32_t size, const wchar16 *path)
{
    size_t len = 0;
    wchar16 *text = (section && key && path) ? read_file(path, &len) : NULL;
    if (text) {
        int in_section = 0;
        for (size_t start = 0; start < len;) {
            size_t end = start;
            while (end < len && text[end] != '\n' && text[end] != '\r') end++;
            size_t s = start;
            while (s < end && is_blank(text[s])) s++;
            if (s < end && text[s] == '[') {
                size_t close = s + 1;
                while (close < end && text[close] != ']') close++;
                in_section = close < end && name_equals(text, s + 1, close, section);
            } else if (in_section && s < end && text[s] != ';') {
                size_t eq = s;
                while (eq < end && text[eq] != '=') eq++;
                if (eq < end && name_equals(text, s, eq, key)) {
                    size_t v = eq + 1, e = end;
                    while (v < e && is_blank(text[v])) v++;
                    while (e > v && is_blank(text[e - 1])) e--;
                    if (e - v >= 2 && (text[v] == '"' || text[v] == '\'') && text[e - 1] == text[v]) { v++; e--; }
                    uint32_t n = copy_out(text + v, e - v, ret, size);
                    free(text);
                    return n;
                }
            }
            start = end + 1;
        }
        free(text);
    }
    size_t n = 0;
    while (def && def[n]) n++;
    while (n > 0 && def[n - 1] == ' ') n--;
    return copy_out(def, n, ret, size);
}

/* The same entry under the name without the W, for callers declaring it so. */
uint32_t GetPrivateProfileString(const wchar16 *section, const wchar16 *key, const wchar16 *def,
                                 wchar16 *ret, uint32_t size, const wchar16 *path)
{
    return GetPrivateProfileStringW(section, key, def, ret, size, path);
}

#define MAX_CTRL_HANDLERS 64
static void *ctrl_handlers[MAX_CTRL_HANDLERS];
static int ctrl_handler_count;

/* Adds or removes a handler as Windows does; removing one that is not registered fails. */
int SetConsoleCtrlHandler(void *handler, int add)
{
    if (add) {
        if (ctrl_handler_count == MAX_CTRL_HANDLERS) return 0;
        ctrl_handlers[ctrl_handler_count++] = handler;
        return 1;
    }
    for (int i = ctrl_handler_count - 1; i >= 0; i--) {
        if (ctrl_handlers[i] == handler) {
            for (; i < ctrl_handler_count - 1; i++) ctrl_handlers[i] = ctrl_handlers[i + 1];
            ctrl_handler_count--;
            return 1;
        }
    }
    return 0;
}
