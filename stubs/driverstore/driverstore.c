/*
 * Stand-in for Windows' driver store and plugged-in devices, for running DriverInstaller under Mono.
 * It is NOT Windows' setupapi.dll / newdev.dll: it gives DriverInstaller.cs the two
 * calls it makes, working on a folder named by the environment variable DRIVER_STORE_DIR:
 *   <dir>/oemN.inf      INF files staged by SetupCopyOEMInf
 *   <dir>/devices.txt   hardware IDs of the devices present, one a line (written by whoever runs it)
 *   <dir>/drivers.txt   "hardwareId<TAB>oemN.inf" lines: which INF serves which device
 * Built into libsetupapi.so, linked as libnewdev.so: the names Mono probes for the DLLs.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <errno.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_NO_SUCH_DEVINST 0xE000020B
#define ERROR_NO_COMPAT_DRIVERS 0xE0000228

/* The calls' error code is errno, which Mono keeps for Marshal.GetLastWin32Error after a SetLastError call. */
#define last_error errno

static const char *store_dir(void)
{
    const char *dir = getenv("DRIVER_STORE_DIR");
    return dir && *dir ? dir : ".";
}

static char *read_all(const char *path, long *size)
{
    FILE *f = fopen(path, "rb");
    char *buf;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    *size = ftell(f);
    fseek(f, 0, SEEK_SET);
    buf = malloc(*size + 1);
    if (buf && fread(buf, 1, *size, f) != (size_t)*size) { free(buf); buf = NULL; }
    if (buf) buf[*size] = 0;
    fclose(f);
    return buf;
}

/* Finds the store's oemN.inf identical to src; returns N, or -1 with the next free N in *free_n. */
static int find_in_store(const char *src, long src_size, int *free_n)
{
    char path[4096];
    int n;
    for (n = 0;; n++) {
        long size;
        char *data;
        snprintf(path, sizeof path, "%s/oem%d.inf", store_dir(), n);
        data = read_all(path, &size);
        if (!data) { *free_n = n; return -1; }
        if (size == src_size && memcmp(data, src, size) == 0) { free(data); return n; }
        free(data);
    }
}

int SetupCopyOEMInf(const char *source, const char *media, int mediaType, int copyStyle,
                    char *dest, int destSize, int requiredSize, char *destComponent)
{
    long size;
    int n, free_n;
    char path[4096];
    FILE *f;
    char *data = source ? read_all(source, &size) : NULL;
    if (!data) { last_error = ERROR_FILE_NOT_FOUND; return 0; }
    n = find_in_store(data, size, &free_n);
    if (n < 0) {
        snprintf(path, sizeof path, "%s/oem%d.inf", store_dir(), free_n);
        f = fopen(path, "wb");
        if (!f) { free(data); last_error = ERROR_PATH_NOT_FOUND; return 0; }
        fwrite(data, 1, size, f);
        fclose(f);
    }
    free(data);
    last_error = ERROR_SUCCESS;
    return 1;
}

/* Whether text holds id as a whole, case-blind token (INF hardware IDs are case-insensitive). */
static int names_id(const char *text, const char *id)
{
    size_t len = strlen(id);
    const char *p;
    for (p = text; *p; p++) {
        if (strncasecmp(p, id, len) == 0) {
            char before = p == text ? ' ' : p[-1], after = p[len];
            if (strchr(" \t,=\r\n", before) && strchr(" \t,;\r\n", after ? after : ' ')) return 1;
        }
    }
    return 0;
}

static int device_present(const char *id)
{
    char path[4096], line[1024];
    FILE *f;
    int found = 0;
    snprintf(path, sizeof path, "%s/devices.txt", store_dir());
    f = fopen(path, "r");
    if (!f) return 0;
    while (!found && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        found = strcasecmp(line, id) == 0;
    }
    fclose(f);
    return found;
}

/* Rewrites drivers.txt with id served by inf, dropping the line that served id before. */
static void record_driver(const char *id, const char *inf)
{
    char path[4096], tmp[4200], line[4096];
    FILE *in, *out;
    size_t len = strlen(id);
    snprintf(path, sizeof path, "%s/drivers.txt", store_dir());
    snprintf(tmp, sizeof tmp, "%s.tmp", path);
    out = fopen(tmp, "w");
    if (!out) return;
    in = fopen(path, "r");
    while (in && fgets(line, sizeof line, in)) {
        if (!(strncasecmp(line, id, len) == 0 && line[len] == '\t')) fputs(line, out);
    }
    if (in) fclose(in);
    fprintf(out, "%s\t%s\n", id, inf);
    fclose(out);
    rename(tmp, path);
}

int UpdateDriverForPlugAndPlayDevices(void *hwndParent, const char *hardwareId, const char *fullInfPath,
                                      unsigned int installFlags, int *rebootRequired)
{
    long size;
    int n, free_n;
    char name[64];
    char *data = fullInfPath ? read_all(fullInfPath, &size) : NULL;
    if (!data) { last_error = ERROR_FILE_NOT_FOUND; return 0; }
    if (!hardwareId || !device_present(hardwareId)) { free(data); last_error = ERROR_NO_SUCH_DEVINST; return 0; }
    if (!names_id(data, hardwareId)) { free(data); last_error = ERROR_NO_COMPAT_DRIVERS; return 0; }
    n = find_in_store(data, size, &free_n);
    free(data);
    if (n >= 0) snprintf(name, sizeof name, "oem%d.inf", n);
    record_driver(hardwareId, n >= 0 ? name : fullInfPath);
    if (rebootRequired) *rebootRequired = 0;
    last_error = ERROR_SUCCESS;
    return 1;
}
