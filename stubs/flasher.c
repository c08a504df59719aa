/*
 * flasher.c - Linux stand-in for the native Windows library "flasher.dll".
 *
 * The real library talks to a handheld device over USB and flashes firmware
 * packages onto it.  This stub replaces both the library and the device so
 * that the C# wrappers (FlasherLib.cs, FlasherLib_Old.cs) can be run under
 * Mono without hardware.  Build:
 *     gcc -shared -fPIC -O2 -Wall -o libflasher.so flasher.c
 *
 * THE DEVICE
 * A small text file named by the environment variable FLASHER_DEVICE (read
 * at each call).  No variable or no file: no device is connected.  Deleting
 * the file while a handle is open is noticed as the device being pulled out.
 * Format, one key=value per line:
 *     name=Handheld HX-1
 *     hwid=HX-1
 *     revision=2204
 *     software=HX-1_2023_9.5-1_PR
 *     variant=PR              (optional)
 * Flashing an image writes its bytes to "<device file>.img<type>" beside the
 * device file; a software update rewrites the software= line.
 *
 * PACKAGE FORMAT
 * A package is a file with a text header, binary-safe image data:
 *     FLASHERPKG 1\n
 *     version <version string>\n
 *     hwid <hardware id>\n          (one line per hardware id it fits; at least one)
 *     variant <variant>\n           (optional: the software variant it is built for)
 *     image <type> <size>\n         (type: ImageType number, size: byte count)
 *     <size bytes of image data>\n  (the raw bytes, then one newline)
 *     image ...                      (more images)
 *
 * Error codes (FlasherLibErrorCode): -1 UnknownError, 0 NoError,
 * 1 NoDeviceDetected, 2 NoDeviceDescription, 3 InvalidPackage, 4 FileError,
 * 5 OutOfMemory, 6 OperationCancelled, 7 WriteFailed, 8 SoftwareUpdateFailed,
 * 9 BootFailed, 10 UnsupportedVariant, 11 ClockMaladjusted,
 * 12 OutOfDiskSpace, 13 TooManyFailures, 15 UnsupportedPackage.  Failures are
 * reported to the error listener; the older calls (DetectDevice,
 * FlashOperatingSystem, Boot) also keep the code for GetLastErrorCode().
 *
 * Marshalling: strings are UTF-8, C# bool is a 4-byte int, handles are
 * pointers, callbacks run synchronously on the calling thread.
 */
#include <ctype.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

enum { E_NODEVICE = 1, E_NODESC = 2, E_INVALIDPKG = 3, E_FILE = 4, E_MEMORY = 5,
       E_CANCELLED = 6, E_WRITE = 7, E_SWUPDATE = 8, E_BOOT = 9,
       E_VARIANT = 10, E_UNSUPPORTEDPKG = 15 };

typedef int (*ProgressListener)(double progress);
typedef int (*FlasherProgress)(double total, double image);
typedef void (*ErrorListener)(int code, const char *message);
typedef void (*DebugListener)(const char *message);
typedef void (*TraceListener)(const char *source, const char *message);
typedef void (*ImageListener)(void *image);

#define MAX_FIELD 256
#define MAX_HWIDS 32
#define MAX_IMAGES 64

struct device { char path[4096]; };

struct image { int type; int size; const unsigned char *data; };

struct package {
    char version[MAX_FIELD];
    char variant[MAX_FIELD];
    char hwids[MAX_HWIDS][MAX_FIELD];
    int nhwids;
    struct image images[MAX_IMAGES];
    int nimages;
    unsigned char *buf;              /* whole file; images point into it */
};

/* Progress reporting shared by the new and the old flashing calls. */
struct progress {
    ProgressListener single;         /* FlashDeviceImage: image % */
    FlasherProgress both;            /* FlashOperatingSystem: total %, image % */
    double done, total, size;        /* bytes flashed before, all bytes, this image */
};

static ErrorListener g_error;
static DebugListener g_debug;
static TraceListener g_trace;
static int g_err;                    /* code of the most recent failure */
static int g_last;                   /* GetLastErrorCode() for the older calls */

/* ---- helpers ---------------------------------------------------------- */

#define FORMAT(msg, fmt) \
    char msg[1024]; va_list ap; \
    va_start(ap, fmt); vsnprintf(msg, sizeof msg, fmt, ap); va_end(ap)

static void fail(int code, const char *fmt, ...)
{
    FORMAT(msg, fmt);
    g_err = code;
    if (g_error)
        g_error(code, msg);
}

static void debug(const char *fmt, ...)
{
    FORMAT(msg, fmt);
    if (g_debug)
        g_debug(msg);
}

static void trace(const char *fmt, ...)
{
    FORMAT(msg, fmt);
    if (g_trace)
        g_trace("device", msg);
}

static int copy_out(char *buf, int len, const char *s)
{
    if (!buf || len <= 0)
        return 0;
    snprintf(buf, (size_t)len, "%s", s);
    return 1;
}

static const char *device_path(void)
{
    const char *p = getenv("FLASHER_DEVICE");
    return (p && *p && access(p, F_OK) == 0) ? p : NULL;
}

/* Reads a whole file into a NUL-terminated malloc'd buffer. The program hands
 * over Windows paths, so '\\' is taken as '/'. */
static unsigned char *read_file(const char *winpath, size_t *len)
{
    char path[4096];
    snprintf(path, sizeof path, "%s", winpath);
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    FILE *f = fopen(path, "rb");
    unsigned char *buf = NULL;
    struct stat st;
    size_t n = 0;
    if (f && fstat(fileno(f), &st) == 0 && S_ISREG(st.st_mode) && (n = (size_t)st.st_size,
        (buf = malloc(n + 1)) != NULL) && fread(buf, 1, n, f) == n) {
        buf[n] = 0;
        *len = n;
    } else {
        free(buf);
        buf = NULL;
    }
    if (f)
        fclose(f);
    return buf;
}

/* Looks up "key=" in the device file; 1 and the value if present. */
static int device_get(const char *path, const char *key, char *out, size_t n)
{
    char line[1024];
    size_t klen = strlen(key);
    int found = 0;
    FILE *f = path ? fopen(path, "r") : NULL;
    while (f && !found && fgets(line, sizeof line, f)) {
        if (strncmp(line, key, klen) == 0 && line[klen] == '=') {
            line[strcspn(line, "\r\n")] = 0;
            snprintf(out, n, "%s", line + klen + 1);
            found = 1;
        }
    }
    if (f)
        fclose(f);
    return found;
}

static int device_query(struct device *d, const char *key, char *buf, int len)
{
    char value[1024];
    return d && device_get(d->path, key, value, sizeof value) ? copy_out(buf, len, value) : 0;
}

static int report(struct progress *p, double pct)
{
    if (p->single)
        return p->single(pct);
    if (p->both)
        return p->both(p->total > 0 ? (p->done + pct / 100.0 * p->size) * 100.0 / p->total
                                    : pct, pct);
    return 1;
}

/* Writes one image to "<device file>.img<type>" in ten steps. */
static int flash_image(const char *devpath, const struct image *img, struct progress *p)
{
    char path[4200];
    FILE *f;
    int i, done = 0, end = 0;
    if (!img || !devpath || access(devpath, F_OK) != 0) {
        fail(E_WRITE, "cannot write image: no %s", img ? "device" : "image");
        return 0;
    }
    snprintf(path, sizeof path, "%s.img%d", devpath, img->type);
    debug("flashing image type %d, %d bytes to %s", img->type, img->size, path);
    if (!(f = fopen(path, "wb"))) {
        fail(E_WRITE, "cannot write image type %d to %s", img->type, path);
        return 0;
    }
    for (i = 0; i <= 10; i++, done = end) {
        end = (int)((long long)img->size * i / 10);
        if (fwrite(img->data + done, 1, (size_t)(end - done), f) != (size_t)(end - done))
            break;
        if (i > 0)
            usleep(30000);
        if (!report(p, i * 10.0)) {
            fclose(f);
            fail(E_CANCELLED, "flashing image type %d cancelled", img->type);
            return 0;
        }
    }
    if (fclose(f) != 0 || i <= 10) {
        fail(E_WRITE, "write of image type %d to %s failed", img->type, path);
        return 0;
    }
    return 1;
}

/* Rewrites the software= line of the device file, keeping the others. */
static int set_software(const char *devpath, const char *version)
{
    size_t len;
    unsigned char *buf = devpath ? read_file(devpath, &len) : NULL;
    char *line, *next;
    int replaced = 0, ok = 0;
    FILE *f = buf ? fopen(devpath, "w") : NULL;
    for (line = (char *)buf; f && *line; line = next) {
        next = strchr(line, '\n');
        next = next ? next + 1 : line + strlen(line);
        if (strncmp(line, "software=", 9) == 0 && (replaced = 1))
            fprintf(f, "software=%s\n", version);
        else
            fprintf(f, "%.*s%s", (int)(next - line), line, next[-1] == '\n' ? "" : "\n");
    }
    if (f && !replaced)
        fprintf(f, "software=%s\n", version);
    if (f)
        ok = fclose(f) == 0;
    free(buf);
    if (!ok)
        fail(E_SWUPDATE, "cannot update the device software to %s", version);
    else
        debug("device software set to %s", version);
    return ok;
}

/* Copies a header line's value into out; 0 if empty or too long. */
static int take_value(const char *s, size_t n, char *out)
{
    if (n == 0 || n >= MAX_FIELD)
        return 0;
    memcpy(out, s, n);
    out[n] = 0;
    return 1;
}

/* Exported as OpenPackage; also used by FlashOperatingSystem. */
struct package *OpenPackage(const char *filename, ProgressListener progress)
{
    size_t len = 0, pos, n = 0;
    struct package *pkg;
    struct image *img;
    char *line = "", *end, *p;
    const char *why = NULL;
    long v, size;
    int code = E_INVALIDPKG;

    if (progress)
        progress(0);
    if (!(pkg = calloc(1, sizeof *pkg)) || !filename || !(pkg->buf = read_file(filename, &len))) {
        fail(pkg ? E_FILE : E_MEMORY, "cannot read package file %s",
             filename ? filename : "(none)");
        free(pkg);
        return NULL;
    }
    if (progress)
        progress(50);
    if (len < 11 || memcmp(pkg->buf, "FLASHERPKG ", 11) != 0)
        why = "not a package (no FLASHERPKG header)";
    for (pos = 0; pos < len && !why; ) {
        line = (char *)pkg->buf + pos;
        end = memchr(line, '\n', len - pos);
        n = end ? (size_t)(end - line) : len - pos;
        pos += n + (end ? 1 : 0);
        if (n > 0 && line[n - 1] == '\r')
            n--;
        if (line == (char *)pkg->buf) {
            v = strtol(line + 11, &p, 10);
            if (!isdigit((unsigned char)line[11]) || p != line + n)
                why = "bad FLASHERPKG header line";
            else if (v != 1)
                code = E_UNSUPPORTEDPKG, why = "unsupported package format version";
        } else if (n > 8 && strncmp(line, "version ", 8) == 0) {
            if (!take_value(line + 8, n - 8, pkg->version))
                why = "bad version line";
        } else if (n > 8 && strncmp(line, "variant ", 8) == 0) {
            if (!take_value(line + 8, n - 8, pkg->variant))
                why = "bad variant line";
        } else if (n > 5 && strncmp(line, "hwid ", 5) == 0) {
            if (pkg->nhwids == MAX_HWIDS || !take_value(line + 5, n - 5, pkg->hwids[pkg->nhwids++]))
                why = "bad or too many hwid lines";
        } else if (n > 6 && strncmp(line, "image ", 6) == 0 && pkg->nimages < MAX_IMAGES) {
            img = &pkg->images[pkg->nimages++];
            v = strtol(line + 6, &p, 10);
            if (!isdigit((unsigned char)line[6]) || *p != ' ' || !isdigit((unsigned char)p[1])
                || v > 255 || (size = strtol(p + 1, &p, 10)) > 0x7fffffff || p != line + n)
                why = "bad image line";
            else if ((size_t)size + 1 > len - pos || pkg->buf[pos + size] != '\n')
                why = "image data truncated";
            else {
                img->type = (int)v;
                img->size = (int)size;
                img->data = pkg->buf + pos;
                pos += (size_t)size + 1;
            }
        } else {
            why = "unexpected line (or too many images)";
        }
    }
    if (!why && (!pkg->version[0] || !pkg->nhwids || !pkg->nimages)) {
        why = !pkg->version[0] ? "no version line" : !pkg->nhwids ? "no hwid line" : "no image";
        line = "";
    }
    if (why) {
        fail(code, "package %s: %s%s%.*s", filename, why, line[0] ? " at: " : "",
             (int)(n > 60 ? 60 : n), line);
        free(pkg->buf);
        free(pkg);
        return NULL;
    }
    if (progress)
        progress(100);
    debug("opened package %s: version %s, %d images", filename, pkg->version, pkg->nimages);
    return pkg;
}

/* Checks that the package fits the hardware id and software variant. */
static int package_fits(const struct package *pkg, const char *hwid, const char *variant)
{
    int i;
    for (i = 0; i < pkg->nhwids; i++)
        if (hwid && strcmp(pkg->hwids[i], hwid) == 0)
            break;
    if (i == pkg->nhwids) {
        fail(E_INVALIDPKG, "package %s does not fit hardware '%s'", pkg->version, hwid ? hwid : "");
        return 0;
    }
    if (pkg->variant[0] && variant && variant[0] && strcmp(pkg->variant, variant) != 0) {
        fail(E_VARIANT, "package variant %s does not match device variant %s",
             pkg->variant, variant);
        return 0;
    }
    return 1;
}

/* ---- listeners -------------------------------------------------------- */

void AttachErrorListener(ErrorListener l) { g_error = l; }
void DetachErrorListener(void) { g_error = NULL; }
void AttachDebugListener(DebugListener l) { g_debug = l; }
void DetachDebugistener(void) { g_debug = NULL; }
void AttachTraceListener(TraceListener l) { g_trace = l; }
void DetachTraceListener(void) { g_trace = NULL; }

/* ---- device ----------------------------------------------------------- */

struct device *OpenDevice(void)
{
    const char *path = device_path();
    struct device *d;
    if (!path || !(d = malloc(sizeof *d)))
        return NULL;
    snprintf(d->path, sizeof d->path, "%s", path);
    debug("opened device %s", d->path);
    return d;
}

void CloseDevice(struct device *d, int boot)
{
    trace("close boot=%d", boot);
    free(d);
}

int QueryDeviceStatus(struct device *d, int *status)
{
    if (!d || access(d->path, F_OK) != 0)
        return 0;
    if (status)
        *status = 0;
    return 1;
}

#define DEVICE_QUERY(fn, key) \
    int fn(struct device *d, char *buf, int len) { return device_query(d, key, buf, len); }
DEVICE_QUERY(QueryDeviceName, "name")
DEVICE_QUERY(QueryDeviceHardware, "hwid")
DEVICE_QUERY(QueryDeviceRevision, "revision")
DEVICE_QUERY(QueryDeviceSoftware, "software")
DEVICE_QUERY(QueryDeviceVariant, "variant")
DEVICE_QUERY(QueryDeviceSoftwareVariant, "variant")

int FlashDeviceImage(struct device *device, struct image *image, ProgressListener progress)
{
    struct progress p = { progress, NULL, 0, 0, 0 };
    return flash_image(device ? device->path : NULL, image, &p);
}

int UpdateDeviceSoftware(struct device *device, struct package *pkg)
{
    return set_software(device && pkg ? device->path : NULL, pkg ? pkg->version : "");
}

int SetRDMode(struct device *d, int enable)
{
    (void)d;
    trace("rdmode %d", enable ? 1 : 0);
    return 0;
}

/* ---- packages --------------------------------------------------------- */

void ClosePackage(struct package *pkg)
{
    if (pkg)
        free(pkg->buf);
    free(pkg);
}

int QueryPackageVersion(struct package *pkg, char *buf, int len)
{
    return pkg ? copy_out(buf, len, pkg->version) : 0;
}

int QueryPackageVariant(struct package *pkg, char *buf, int len)
{
    return pkg && pkg->variant[0] ? copy_out(buf, len, pkg->variant) : 0;
}

int QueryPackageImages(struct package *pkg, const char *hwid, const char *hwrev,
                       const char *variant, ImageListener cb)
{
    int i;
    (void)hwrev;
    if (!pkg) {
        fail(E_INVALIDPKG, "no package");
        return 0;
    }
    if (!package_fits(pkg, hwid, variant))
        return 0;
    for (i = 0; i < pkg->nimages; i++)
        if (cb)
            cb(&pkg->images[i]);
    return 1;
}

int QueryImageType(struct image *img, int *out)
{
    return img && out ? (*out = img->type, 1) : 0;
}

int QueryImageSize(struct image *img, int *out)
{
    return img && out ? (*out = img->size, 1) : 0;
}

/* ---- older calls ------------------------------------------------------ */

static int old_done(int ok)
{
    g_last = ok ? 0 : g_err;
    return ok;
}

int DetectDevice(char *name, int len)
{
    const char *path = device_path();
    char value[1024];
    g_last = 0;
    if (!path) {
        fail(E_NODEVICE, "no device detected");
        return old_done(0);
    }
    if (!device_get(path, "name", value, sizeof value)) {
        fail(E_NODESC, "device has no name");
        return old_done(0);
    }
    return old_done(copy_out(name, len, value));
}

int FlashOperatingSystem(const char *filename, FlasherProgress cb)
{
    const char *path = device_path();
    char hwid[MAX_FIELD] = "", variant[MAX_FIELD] = "";
    struct progress p = { NULL, cb, 0, 0, 0 };
    struct package *pkg;
    int i, ok = 1;

    g_last = 0;
    if (!path) {
        fail(E_NODEVICE, "no device detected");
        return old_done(0);
    }
    if (!(pkg = OpenPackage(filename, NULL)))
        return old_done(0);
    device_get(path, "hwid", hwid, sizeof hwid);
    device_get(path, "variant", variant, sizeof variant);
    ok = package_fits(pkg, hwid, variant);
    for (i = 0; i < pkg->nimages; i++)
        p.total += pkg->images[i].size;
    for (i = 0; ok && i < pkg->nimages; i++) {
        p.size = pkg->images[i].size;
        ok = flash_image(path, &pkg->images[i], &p);
        p.done += p.size;
    }
    if (ok)
        ok = set_software(path, pkg->version);
    ClosePackage(pkg);
    return old_done(ok);
}

int GetLastErrorCode(void) { return g_last; }

int Boot(const char *commandLine)
{
    g_last = 0;
    trace("boot %s", commandLine ? commandLine : "(no command line)");
    if (!device_path()) {
        fail(E_BOOT, "boot failed: no device");
        return old_done(0);
    }
    return old_done(1);
}
