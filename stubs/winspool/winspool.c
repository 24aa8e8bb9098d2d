/*
 * Stand-in for the Windows print spooler (winspool.drv) and its thermal printer, for running
 * KitchenLabelPrinter under Mono. Only the functions RawPrinterHelper calls are here.
 *
 * A printer is a folder under the directory named by WINSPOOL_DIR; EnumPrintersW lists those
 * folders, and each document is written whole, at EndDocPrinter, to a new numbered file
 * (000001.prn, 000002.prn, ...) in its printer's folder. Opening a name with no folder fails.
 * Strings cross as UTF-16, as Mono marshals them for CharSet.Unicode.
 */
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <iconv.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_PRINTER_NAME 1801
#define ERROR_INVALID_HANDLE 6

typedef uint16_t WCHAR;

typedef struct {
    WCHAR *pDocName;
    WCHAR *pOutputFile;
    WCHAR *pDatatype;
} DOC_INFO_1;

typedef struct {
    WCHAR *pPrinterName;
    WCHAR *pServerName;
    uint32_t Attributes;
} PRINTER_INFO_4;

typedef struct {
    char dir[PATH_MAX];
    char *doc;
    size_t len;
    int in_doc;
} PRINTER;

static size_t wlen(const WCHAR *s)
{
    size_t n = 0;
    while (s[n]) n++;
    return n;
}

/* Converts between UTF-8 and UTF-16LE; returns the bytes written, or -1. */
static long convert(const char *to, const char *from, const char *in, size_t inlen, char *out, size_t outlen)
{
    iconv_t cd = iconv_open(to, from);
    if (cd == (iconv_t)-1) return -1;
    char *pin = (char *)in, *pout = out;
    size_t left = outlen;
    size_t r = iconv(cd, &pin, &inlen, &pout, &left);
    iconv_close(cd);
    return r == (size_t)-1 ? -1 : (long)(outlen - left);
}

static int printer_dir(const char *name, char *path)
{
    const char *root = getenv("WINSPOOL_DIR");
    struct stat st;
    if (!root || !*name || strchr(name, '/') || !strcmp(name, ".") || !strcmp(name, "..")) return 0;
    snprintf(path, PATH_MAX, "%s/%s", root, name);
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

int OpenPrinterW(const WCHAR *pPrinterName, PRINTER **phPrinter, void *pDefault)
{
    char name[PATH_MAX];
    long n = pPrinterName ? convert("UTF-8", "UTF-16LE", (const char *)pPrinterName,
                                    wlen(pPrinterName) * 2, name, sizeof name - 1) : -1;
    PRINTER *p;
    (void)pDefault;
    *phPrinter = NULL;
    if (n < 0) { errno = ERROR_INVALID_PRINTER_NAME; return 0; }
    name[n] = 0;
    p = calloc(1, sizeof *p);
    if (!p || !printer_dir(name, p->dir)) { free(p); errno = ERROR_INVALID_PRINTER_NAME; return 0; }
    *phPrinter = p;
    return 1;
}

int StartDocPrinterW(PRINTER *p, uint32_t level, DOC_INFO_1 *info)
{
    static int job = 0;
    (void)level; (void)info;
    if (!p || p->in_doc) { errno = ERROR_INVALID_HANDLE; return 0; }
    p->in_doc = 1;
    p->len = 0;
    return ++job;
}

int WritePrinter(PRINTER *p, const void *pBuf, uint32_t cbBuf, uint32_t *pcWritten)
{
    char *grown;
    *pcWritten = 0;
    if (!p || !p->in_doc) { errno = ERROR_INVALID_HANDLE; return 0; }
    grown = realloc(p->doc, p->len + cbBuf + 1);
    if (!grown) return 0;
    p->doc = grown;
    memcpy(p->doc + p->len, pBuf, cbBuf);
    p->len += cbBuf;
    *pcWritten = cbBuf;
    return 1;
}

int EndDocPrinter(PRINTER *p)
{
    char path[PATH_MAX + 16];
    int fd = -1, n;
    if (!p || !p->in_doc) { errno = ERROR_INVALID_HANDLE; return 0; }
    p->in_doc = 0;
    for (n = 1; fd < 0 && n < 1000000; n++) {
        snprintf(path, sizeof path, "%s/%06d.prn", p->dir, n);
        fd = open(path, O_WRONLY | O_CREAT | O_EXCL, 0644);
        if (fd < 0 && errno != EEXIST) return 0;
    }
    if (fd < 0) return 0;
    n = write(fd, p->doc, p->len) == (ssize_t)p->len;
    close(fd);
    return n;
}

int ClosePrinter(PRINTER *p)
{
    if (!p) { errno = ERROR_INVALID_HANDLE; return 0; }
    free(p->doc);
    free(p);
    return 1;
}

int EnumPrintersW(uint32_t flags, const WCHAR *name, uint32_t level, unsigned char *pPrinterEnum,
                  uint32_t cbBuf, uint32_t *pcbNeeded, uint32_t *pcReturned)
{
    const char *root = getenv("WINSPOOL_DIR");
    char names[256][NAME_MAX + 1], path[PATH_MAX];
    WCHAR wide[256][NAME_MAX + 1];
    long wbytes[256];
    uint32_t count = 0, needed, i;
    struct dirent *e;
    DIR *d = root ? opendir(root) : NULL;
    unsigned char *strings;
    (void)flags; (void)name; (void)level;

    while (d && count < 256 && (e = readdir(d))) {
        if (printer_dir(e->d_name, path)) strcpy(names[count++], e->d_name);
    }
    if (d) closedir(d);

    needed = count * sizeof(PRINTER_INFO_4);
    for (i = 0; i < count; i++) {
        wbytes[i] = convert("UTF-16LE", "UTF-8", names[i], strlen(names[i]), (char *)wide[i], sizeof wide[i] - 2);
        if (wbytes[i] < 0) wbytes[i] = 0;
        wide[i][wbytes[i] / 2] = 0;
        needed += wbytes[i] + 2;
    }
    *pcbNeeded = needed;
    *pcReturned = 0;
    if (cbBuf < needed || !pPrinterEnum) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }

    strings = pPrinterEnum + count * sizeof(PRINTER_INFO_4);
    for (i = 0; i < count; i++) {
        PRINTER_INFO_4 *info = (PRINTER_INFO_4 *)pPrinterEnum + i;
        memcpy(strings, wide[i], wbytes[i] + 2);
        info->pPrinterName = (WCHAR *)strings;
        info->pServerName = NULL;
        info->Attributes = 0;
        strings += wbytes[i] + 2;
    }
    *pcReturned = count;
    return 1;
}
