/* Stand-in for the Windows spooler (winspool.drv) and the printer behind it, for Linux.
 * Built as libwinspool.drv.so, which .NET loads for Win32Printer's DllImport("winspool.drv").
 * Each document's bytes are written unchanged to a file named for the printer, in the folder
 * that the environment variable WINSPOOL_DIR names, or to the document's output file if it has one.
 * A call that can't do its work returns failure with errno set, which .NET hands on as the
 * last Win32 error. Strings come as UTF-16, as the W entry points take them. */
#include <errno.h>
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef struct { char name[1024]; FILE *file; } printer;
typedef struct { const uint16_t *doc_name, *output_file, *data_type; } doc_info_1;

static int to_utf8(const uint16_t *text, char *out, size_t size)
{
    size_t length = 0;
    while (text[length])
        length++;
    char *in = (char *)text;
    size_t in_left = length * 2, out_left = size - 1;
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    size_t result = iconv(cd, &in, &in_left, &out, &out_left);
    iconv_close(cd);
    *out = 0;
    return result != (size_t)-1;
}

int OpenPrinterW(const uint16_t *name, printer **handle, void *defaults)
{
    printer *p = calloc(1, sizeof *p);
    if (!name || !to_utf8(name, p->name, sizeof p->name)) {
        free(p);
        errno = EINVAL;
        return 0;
    }
    *handle = p;
    return 1;
}

uint32_t StartDocPrinterW(printer *p, uint32_t level, const doc_info_1 *info)
{
    const char *dir = getenv("WINSPOOL_DIR");
    char path[4096];
    if (level != 1 || (info->output_file ? !to_utf8(info->output_file, path, sizeof path) : !dir)) {
        errno = EINVAL;
        return 0;
    }
    if (!info->output_file)
        snprintf(path, sizeof path, "%s/%s", dir, p->name);
    p->file = fopen(path, "wb");
    return p->file != NULL;
}

int StartPagePrinter(printer *p)
{
    errno = EBADF;
    return p->file != NULL;
}

int WritePrinter(printer *p, const void *data, uint32_t count, uint32_t *written)
{
    *written = p->file ? fwrite(data, 1, count, p->file) : 0;
    return p->file && *written == count;
}

int EndPagePrinter(printer *p)
{
    errno = EBADF;
    return p->file != NULL;
}

int EndDocPrinter(printer *p)
{
    int closed = p->file && fclose(p->file) == 0;
    p->file = NULL;
    return closed;
}

int ClosePrinter(printer *p)
{
    if (p->file)
        fclose(p->file);
    free(p);
    return 1;
}
