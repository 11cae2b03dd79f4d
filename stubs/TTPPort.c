/*
 * Stand-in for TTPPort.dll, the ticket printer's port library (a device: not rebuilt).
 * Built into libTTPPort.so, which Mono loads for DllImport("TTPPort.dll").
 *
 * A printer is attached at port P ("LPT1:") when the folder $TTP_PRINTERS/LPT1 exists
 * (the port name without its ':'). In that folder:
 *   received.bin  every byte sent to the printer is appended here
 *   answer-NN     what the printer answers to the query ESC 0x05 0xNN (NN in lower-case hex):
 *                 answer-07 the firmware version (two bytes), answer-01 the module info,
 *                 answer-63 the configuration XML
 *   status        its first byte is the printer status (0 where there is no such file)
 *   chunk         its first byte is the most bytes that one read returns (all where there is no
 *                 such file), as a port where the answer comes in pieces
 * The answer to the last query stays pending across a close and an open of the port.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_PORTS 16
#define ESC 0x1B

struct port {
    char dir[4096];     /* the printer's folder, "" when the slot is free */
    int open;
    int esc;            /* bytes of ESC 0x05 n seen so far */
    int query;          /* pending query n, -1 for none */
    long offset;        /* bytes of the answer read so far */
};

static struct port ports[MAX_PORTS];

static struct port *lookup(int h)
{
    if (h < 0 || h >= MAX_PORTS || !ports[h].open)
        return NULL;
    return &ports[h];
}

/* the first byte of the file name in the printer's folder, -1 where there is none */
static int first_byte(const struct port *p, const char *name)
{
    char path[4200];
    FILE *f;
    int c;

    snprintf(path, sizeof path, "%s/%s", p->dir, name);
    f = fopen(path, "rb");
    if (f == NULL)
        return -1;
    c = fgetc(f);
    fclose(f);
    return c == EOF ? -1 : c;
}

int PrinterOpen(const char *sPort)
{
    char dir[4096];
    const char *root = getenv("TTP_PRINTERS");
    int i, n, free_slot = -1;
    FILE *f;

    if (root == NULL || sPort == NULL)
        return -1;
    n = (int)strcspn(sPort, ":");
    snprintf(dir, sizeof dir, "%s/%.*s/received.bin", root, n, sPort);
    f = fopen(dir, "ab");       /* succeeds only where the printer's folder exists */
    if (f == NULL)
        return -1;
    fclose(f);
    dir[strlen(dir) - strlen("/received.bin")] = '\0';

    for (i = 0; i < MAX_PORTS; i++) {
        if (strcmp(ports[i].dir, dir) == 0)
            break;
        if (free_slot < 0 && ports[i].dir[0] == '\0')
            free_slot = i;
    }
    if (i == MAX_PORTS) {
        if (free_slot < 0)
            return -1;
        i = free_slot;
        strcpy(ports[i].dir, dir);
        ports[i].query = -1;
    }
    ports[i].open = 1;
    return i;
}

int PrinterSend(int h, const unsigned char *lpBuffer, int dwBytes)
{
    struct port *p = lookup(h);
    char path[4200];
    FILE *f;
    int i;

    if (p == NULL || lpBuffer == NULL || dwBytes < 0)
        return 0;
    snprintf(path, sizeof path, "%s/received.bin", p->dir);
    f = fopen(path, "ab");
    if (f == NULL)
        return 0;
    fwrite(lpBuffer, 1, (size_t)dwBytes, f);
    fclose(f);

    for (i = 0; i < dwBytes; i++) {
        unsigned char b = lpBuffer[i];
        if (p->esc == 2) {
            p->query = b;
            p->offset = 0;
            p->esc = 0;
        } else if (p->esc == 1 && b == 0x05) {
            p->esc = 2;
        } else {
            p->esc = (b == ESC) ? 1 : 0;
        }
    }
    return 1;
}

int PrinterRead(int h, unsigned char *lpBuffer, int nNumberOfBytesToRead, int *lpNumberOfBytesRead)
{
    struct port *p = lookup(h);
    char path[4200];
    FILE *f;
    size_t n = 0;
    int chunk;

    if (lpNumberOfBytesRead != NULL)
        *lpNumberOfBytesRead = 0;
    if (p == NULL || lpBuffer == NULL || lpNumberOfBytesRead == NULL)
        return 0;
    if (p->query < 0 || nNumberOfBytesToRead <= 0)
        return 1;
    chunk = first_byte(p, "chunk");
    if (chunk > 0 && nNumberOfBytesToRead > chunk)
        nNumberOfBytesToRead = chunk;
    snprintf(path, sizeof path, "%s/answer-%02x", p->dir, p->query);
    f = fopen(path, "rb");
    if (f == NULL)
        return 1;
    if (fseek(f, p->offset, SEEK_SET) == 0)
        n = fread(lpBuffer, 1, (size_t)nNumberOfBytesToRead, f);
    fclose(f);
    p->offset += (long)n;
    *lpNumberOfBytesRead = (int)n;
    return 1;
}

void PrinterClose(int h)
{
    struct port *p = lookup(h);

    if (p != NULL)
        p->open = 0;
}

int GetPrinterStatus(int hPrinter, unsigned char *status)
{
    struct port *p = lookup(hPrinter);
    int c;

    if (p == NULL || status == NULL)
        return 0;
    c = first_byte(p, "status");
    *status = c < 0 ? 0 : (unsigned char)c;
    return 1;
}
