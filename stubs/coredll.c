/*
 * Stand-in for coredll.dll, the Windows CE system library (a host: not rebuilt), with the GDI entry
 * points and the printer driver behind CreateDC that the project calls. Built into libcoredll.so,
 * which Mono loads for DllImport("coredll.dll").
 *
 * CreateDC for port P ("LPT1:") gives a device context for the printer at P when the folder
 * $TTP_PRINTERS/LPT1 exists, 0 otherwise. The page drawn on it goes, a line a call, to
 * $TTP_PRINTERS/LPT1/page.txt:
 *   text X Y align=A TEXT      each ExtTextOut: its position, the current SetTextAlign mode, the text
 *   bitblt X Y WxH             each BitBlt: its place and size
 * GetDeviceCaps answers for a 203 dpi page 80 mm wide; the other calls succeed.
 */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>
#include <string.h>
#include <sys/stat.h>

#define MAX_DCS 32
#define DPI 203
#define PAGE_WIDTH (80 * DPI * 10 / 254)
#define PAGE_HEIGHT (220 * DPI * 10 / 254)
#define LINE_HEIGHT 24

struct dc {
    int used;
    char page[4096];    /* page.txt of the printer, "" for a memory device context */
    int align;
    intptr_t object;
};

static struct dc dcs[MAX_DCS];
static intptr_t next_object = 0x1000;

static struct dc *lookup(intptr_t h)
{
    if (h < 1 || h > MAX_DCS || !dcs[h - 1].used)
        return NULL;
    return &dcs[h - 1];
}

static intptr_t new_dc(const char *page)
{
    int i;

    for (i = 0; i < MAX_DCS; i++) {
        if (!dcs[i].used) {
            memset(&dcs[i], 0, sizeof dcs[i]);
            dcs[i].used = 1;
            snprintf(dcs[i].page, sizeof dcs[i].page, "%s", page);
            return i + 1;
        }
    }
    return 0;
}

/* UTF-16 text of count units as UTF-8 */
static void put_text(FILE *f, const uint16_t *text, int count)
{
    int i;

    for (i = 0; text != NULL && i < count; i++) {
        unsigned c = text[i];
        if (c < 0x80) {
            fputc((int)c, f);
        } else if (c < 0x800) {
            fputc((int)(0xC0 | (c >> 6)), f);
            fputc((int)(0x80 | (c & 0x3F)), f);
        } else {
            fputc((int)(0xE0 | (c >> 12)), f);
            fputc((int)(0x80 | ((c >> 6) & 0x3F)), f);
            fputc((int)(0x80 | (c & 0x3F)), f);
        }
    }
}

static FILE *open_page(intptr_t hdc)
{
    struct dc *d = lookup(hdc);

    if (d == NULL || d->page[0] == '\0')
        return NULL;
    return fopen(d->page, "a");
}

void *LocalAlloc(int uFlags, int uBytes)
{
    (void)uFlags;
    return uBytes < 0 ? NULL : calloc(1, (size_t)uBytes);
}

void *LocalFree(void *hMem)
{
    free(hMem);
    return NULL;
}

intptr_t CreateDC(const uint16_t *lpszDriver, const uint16_t *lpszDevice, const uint16_t *lpszOutput, void *lpInitData)
{
    const char *root = getenv("TTP_PRINTERS");
    char port[256], page[4096];
    struct stat st;
    int n = 0;

    (void)lpszDriver; (void)lpszDevice; (void)lpInitData;
    if (root == NULL || lpszOutput == NULL)
        return 0;
    while (lpszOutput[n] != 0 && lpszOutput[n] != ':' && lpszOutput[n] < 0x80 && n < (int)sizeof port - 1) {
        port[n] = (char)lpszOutput[n];
        n++;
    }
    port[n] = '\0';
    snprintf(page, sizeof page, "%s/%s", root, port);
    if (n == 0 || stat(page, &st) != 0 || !S_ISDIR(st.st_mode))
        return 0;
    strncat(page, "/page.txt", sizeof page - strlen(page) - 1);
    return new_dc(page);
}

intptr_t CreateCompatibleDC(intptr_t hDC)
{
    (void)hDC;
    return new_dc("");
}

int DeleteDC(intptr_t hdc)
{
    struct dc *d = lookup(hdc);

    if (d == NULL)
        return 0;
    d->used = 0;
    return 1;
}

int GetDeviceCaps(intptr_t hdc, int nIndex)
{
    (void)hdc;
    switch (nIndex) {
    case 8:  /* HORZRES */
    case 110: /* PHYSICALWIDTH */
        return PAGE_WIDTH;
    case 10: /* VERTRES */
    case 111: /* PHYSICALHEIGHT */
        return PAGE_HEIGHT;
    case 88: /* LOGPIXELSX */
    case 90: /* LOGPIXELSY */
        return DPI;
    default:
        return 0;
    }
}

/* TEXTMETRIC starts with tmHeight; the fifth int is tmExternalLeading */
int GetTextMetrics(intptr_t hdc, int32_t *lptm)
{
    if (lookup(hdc) == NULL || lptm == NULL)
        return 0;
    lptm[0] = LINE_HEIGHT;
    lptm[4] = 0;
    return 1;
}

intptr_t CreateFontIndirect(void *lplf)
{
    return lplf == NULL ? 0 : next_object++;
}

intptr_t SelectObject(intptr_t hdc, intptr_t hgdiobj)
{
    struct dc *d = lookup(hdc);
    intptr_t old;

    if (d == NULL)
        return 0;
    old = d->object ? d->object : 1;
    d->object = hgdiobj;
    return old;
}

int DeleteObject(intptr_t hObject)
{
    return hObject != 0;
}

int SetTextAlign(intptr_t hDC, int fMode)
{
    struct dc *d = lookup(hDC);
    int old;

    if (d == NULL)
        return -1;
    old = d->align;
    d->align = fMode;
    return old;
}

int ExtTextOut(intptr_t hdc, int X, int Y, int fuOptions, void *lprc, const uint16_t *lpString, int cbCount, void *lpDx)
{
    FILE *f = open_page(hdc);

    (void)fuOptions; (void)lprc; (void)lpDx;
    if (f == NULL)
        return 0;
    fprintf(f, "text %d %d align=%d ", X, Y, lookup(hdc)->align);
    put_text(f, lpString, cbCount);
    fputc('\n', f);
    fclose(f);
    return 1;
}

int BitBlt(intptr_t hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, intptr_t hdcSrc, int nXSrc, int nYSrc, int dwRop)
{
    FILE *f = open_page(hdcDest);

    (void)hdcSrc; (void)nXSrc; (void)nYSrc; (void)dwRop;
    if (f == NULL)
        return 0;
    fprintf(f, "bitblt %d %d %dx%d\n", nXDest, nYDest, nWidth, nHeight);
    fclose(f);
    return 1;
}

int StartDoc(intptr_t hdc, void *lpdi)
{
    return lookup(hdc) != NULL && lpdi != NULL;
}

int StartPage(intptr_t hdc)
{
    return lookup(hdc) != NULL;
}

int EndPage(intptr_t hdc)
{
    return lookup(hdc) != NULL;
}

int EndDoc(intptr_t hdc)
{
    return lookup(hdc) != NULL;
}
