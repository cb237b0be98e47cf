/*
 * Stand-in for the Windows print spooler (winspool.drv), which Linux lacks. It is not the
 * spooler: no driver, no queue, no dialog. Mono loads it in place of winspool.drv through
 * SpreadDXNet.dll.config, and it exports only the entry points that PrinterSettings binds.
 * The installed printers are the names in the environment variable WINSPOOL_PRINTERS,
 * separated by ';'. Each keeps, for this process, its default DEVMODEA and the per-user default
 * that SetPrinter level 9 sets. Errors are left in errno, where Mono reads the last Win32 error.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_PRINTER_NAME 1801
#define DM_OUT_BUFFER 2
#define DM_IN_PROMPT 4
#define DM_IN_BUFFER 8
#define IDOK 1
#define DRIVER_EXTRA 16

/* DEVMODEA up to the members set here; the rest of its 156 bytes stays zero. */
typedef struct {
    char dmDeviceName[32];
    short dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    int dmFields;
    short dmOrientation, dmPaperSize, dmPaperLength, dmPaperWidth, dmScale, dmCopies;
    char dmRest[156 - 56];
} DEVMODEA;

#define FULL_SIZE (sizeof(DEVMODEA) + DRIVER_EXTRA)

typedef struct Printer {
    char name[32];
    unsigned char defaults[FULL_SIZE];
    unsigned char *user; /* per-user default, NULL until SetPrinter */
    struct Printer *next;
} Printer;

static Printer *printers;

static int installed(const char *name)
{
    const char *list = getenv("WINSPOOL_PRINTERS");
    size_t len = strlen(name);
    while (list && *list) {
        const char *end = strchr(list, ';');
        size_t n = end ? (size_t)(end - list) : strlen(list);
        if (n == len && len > 0 && strncmp(list, name, n) == 0)
            return 1;
        list = end ? end + 1 : NULL;
    }
    return 0;
}

static Printer *find_or_add(const char *name)
{
    Printer *p;
    DEVMODEA *dm;
    for (p = printers; p; p = p->next)
        if (strcmp(p->name, name) == 0)
            return p;
    p = calloc(1, sizeof(Printer));
    strncpy(p->name, name, sizeof(p->name) - 1);
    dm = (DEVMODEA *)p->defaults;
    strncpy(dm->dmDeviceName, name, sizeof(dm->dmDeviceName) - 1);
    dm->dmSpecVersion = 0x401;
    dm->dmSize = sizeof(DEVMODEA);
    dm->dmDriverExtra = DRIVER_EXTRA;
    dm->dmFields = 0x1 | 0x2 | 0x100; /* DM_ORIENTATION | DM_PAPERSIZE | DM_COPIES */
    dm->dmOrientation = 1;            /* DMORIENT_PORTRAIT */
    dm->dmPaperSize = 9;              /* DMPAPER_A4 */
    dm->dmCopies = 1;
    memset(p->defaults + sizeof(DEVMODEA), 0xD5, DRIVER_EXTRA);
    p->next = printers;
    printers = p;
    return p;
}

static unsigned char *current(Printer *p)
{
    return p->user ? p->user : p->defaults;
}

int OpenPrinterA(const char *name, void **handle, void *defaults)
{
    (void)defaults;
    if (!name || !installed(name)) {
        errno = ERROR_INVALID_PRINTER_NAME;
        return 0;
    }
    *handle = find_or_add(name);
    return 1;
}

int ClosePrinter(void *handle)
{
    (void)handle;
    return 1;
}

/* Level 9 only: PRINTER_INFO_9, whose pDevMode points at a copy of the per-user default that
   follows it in the same buffer, or is NULL while none is set. */
int GetPrinter(void *handle, int level, unsigned char *buffer, int size, int *needed)
{
    Printer *p = handle;
    (void)level;
    *needed = (int)(sizeof(void *) + (p->user ? FULL_SIZE : 0));
    if (!buffer || size < *needed) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    if (p->user) {
        memcpy(buffer + sizeof(void *), p->user, FULL_SIZE);
        *(void **)buffer = buffer + sizeof(void *);
    } else {
        *(void **)buffer = NULL;
    }
    return 1;
}

/* Level 9 only: stores the DEVMODE that PRINTER_INFO_9's pDevMode points at as the per-user
   default. */
int SetPrinter(void *handle, int level, unsigned char *buffer, int command)
{
    Printer *p = handle;
    (void)level;
    (void)command;
    if (!p->user)
        p->user = malloc(FULL_SIZE);
    memcpy(p->user, *(void **)buffer, FULL_SIZE);
    return 1;
}

int DocumentPropertiesA(void *hwnd, void *handle, const char *name, unsigned char *output,
                        const unsigned char *input, int mode)
{
    Printer *p = handle;
    unsigned char work[FULL_SIZE];
    if (mode == 0)
        return FULL_SIZE;
    memcpy(work, (mode & DM_IN_BUFFER) && input ? input : current(p), FULL_SIZE);
    if (mode & DM_IN_PROMPT)
        fprintf(stderr, "winspool stand-in: preferences dialog for \"%s\" (owner window %p): OK\n",
                name, hwnd);
    if ((mode & DM_OUT_BUFFER) && output)
        memcpy(output, work, FULL_SIZE);
    return IDOK;
}
