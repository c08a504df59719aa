/*
 * serverlib.c - stand-in for the native update-server library "ServerLib.dll"
 * and for the update server it talks to, so the GUI can run under Mono on
 * Linux without network access. Built as libServerLib.so (see stubs/Makefile):
 *
 *   gcc -shared -fPIC -O2 -Wall -o libServerLib.so stubs/serverlib.c -lpthread
 *
 * It exports the entry points that ServerLib.cs calls, with its signatures:
 * strings are UTF-16LE, NUL-terminated (CharSet.Unicode); C# bool is a 4-byte
 * int; the progress callback is int (*)(uint32 status, uint32 done, uint32 all).
 * Return codes are the C# enum EConnectionErrors (0 OK, 5 canceled, 10 no
 * data, 11 file save fail, 12-15 session refused, 16 session expired,
 * 17 connection failed).
 *
 * The server
 * ----------
 * The "server" is a local folder named by the environment variable
 * SERVERLIB_SERVER, read again at every request. If it is unset, or the folder
 * or its catalogue is missing, every request answers 17 (CONNECTION_FAILED)
 * and nothing is logged.
 *
 * <server>/catalogue.txt is plain text, one entry per line, fields separated
 * by whitespace; blank lines and lines starting with '#' are ignored:
 *
 *   program  <version> <file>          newest program version and its file
 *   firmware <hwid> <version> <file>   firmware for a hardware id
 *   refuse   <hwid> <bits>             refuse that hardware id with these
 *                                      ServerError bits (decimal): 1 hardware
 *                                      id not valid, 2 timestamp mismatch,
 *                                      4 too many failures
 *
 * Files are named relative to the server folder. A hardware id found neither
 * in a refuse nor in a firmware line is refused with bits 1. The first
 * matching line wins; refuse lines are looked at before firmware lines.
 *
 * The library writes two logs into the server folder (UTF-8, one line each):
 *   end-requests.log   status of each SendFiascoEndRequest ("end", ...)
 *   proxy.log          "<mode> <host> <port>" of each SetProxyServer
 *
 * File downloads copy the file in about 20 chunks with 50 ms pauses, calling
 * the listener with status 1 (program file) or 4 (firmware file).
 */
#include <errno.h>
#include <pthread.h>
#include <stdatomic.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

enum {
    ERR_OK = 0, ERR_CANCELED = 5, ERR_CORRUPTION = 9, ERR_NO_DATA = 10,
    ERR_FILE_SAVE = 11, ERR_TIMESTAMP = 12, ERR_TOO_MANY = 13,
    ERR_HW_INVALID = 14, ERR_MULTIPLE = 15, ERR_SESSION_EXPIRED = 16,
    ERR_CONNECTION_FAILED = 17
};
enum { CB_WF_FILE = 1, CB_FIASCO_FILE = 4 };

typedef int (*listener_t)(uint32_t status, uint32_t downloaded, uint32_t overall);

#define FIELD 1024

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static char g_prog_version[FIELD], g_prog_file[FIELD];
static int g_prog_valid;
static char g_fw_version[FIELD], g_fw_name[FIELD], g_fw_size[32];
static int g_session_open, g_session_error;
static atomic_int g_cancel, g_fw_downloading;

/* ---- string helpers ---------------------------------------------------- */

/* UTF-16LE (NUL-terminated, NULL = empty) to a malloc'd UTF-8 string. */
static char *to_utf8(const uint16_t *s)
{
    size_t n = 0;
    while (s && s[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    if (!out) return NULL;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        else if (c >= 0xD800 && c < 0xE000)
            c = 0xFFFD;
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = 0xC0 | (c >> 6); *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) {
            *p++ = 0xE0 | (c >> 12); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F);
        } else {
            *p++ = 0xF0 | (c >> 18); *p++ = 0x80 | ((c >> 12) & 0x3F);
            *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F);
        }
    }
    *p = 0;
    return out;
}

/* Writes UTF-8 text into a UTF-16 buffer of len characters, NUL included.
 * Returns the number of characters written (without the NUL). */
static uint32_t put_utf16(uint16_t *buf, int32_t len, const char *s)
{
    const unsigned char *u = (const unsigned char *)s;
    int32_t k = 0;
    if (!buf || len <= 0) return 0;
    while (*u) {
        uint32_t c = *u++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) {
            c &= 0x3F >> more;
            for (; more && (*u & 0xC0) == 0x80; more--) c = (c << 6) | (*u++ & 0x3F);
            if (more) c = 0xFFFD;
        } else if (c >= 0x80) c = 0xFFFD;
        if (c >= 0x10000) {
            if (k + 2 > len - 1) break;
            c -= 0x10000;
            buf[k++] = 0xD800 + (c >> 10);
            buf[k++] = 0xDC00 + (c & 0x3FF);
        } else {
            if (k + 1 > len - 1) break;
            buf[k++] = (uint16_t)c;
        }
    }
    buf[k] = 0;
    return (uint32_t)k;
}

static uint32_t put_locked(uint16_t *buf, int32_t len, const char *field)
{
    pthread_mutex_lock(&g_lock);
    uint32_t n = put_utf16(buf, len, field);
    pthread_mutex_unlock(&g_lock);
    return n;
}

/* ---- the server folder ------------------------------------------------- */

/* Returns a malloc'd "<server>/<name>", or NULL when there is no server. */
static char *server_path(const char *name)
{
    const char *dir = getenv("SERVERLIB_SERVER");
    struct stat st;
    if (!dir || !*dir || stat(dir, &st) != 0 || !S_ISDIR(st.st_mode)) return NULL;
    size_t n = strlen(dir) + strlen(name) + 16;
    char *p = malloc(n);
    if (!p) return NULL;
    snprintf(p, n, "%s/catalogue.txt", dir);
    if (stat(p, &st) != 0 || !S_ISREG(st.st_mode)) { free(p); return NULL; }
    snprintf(p, n, "%s/%s", dir, name);
    return p;
}

/* Finds the first catalogue line "<kind> [key] f0 f1"; fields not asked for
 * may be NULL. Returns 1 found, 0 not found, -1 no server. */
static int catalogue_find(const char *kind, const char *key, char *f0, char *f1)
{
    char *path = server_path("catalogue.txt");
    FILE *f = path ? fopen(path, "r") : NULL;
    char line[4096];
    int found = 0;
    free(path);
    if (!f) return -1;
    while (!found && fgets(line, sizeof line, f)) {
        char *save, *tok[5];
        int n = 0;
        for (char *t = strtok_r(line, " \t\r\n", &save); t && n < 5; t = strtok_r(NULL, " \t\r\n", &save))
            tok[n++] = t;
        if (n == 0 || tok[0][0] == '#' || strcmp(tok[0], kind) != 0) continue;
        int first = key ? 2 : 1;
        if (key && (n < 2 || strcmp(tok[1], key) != 0)) continue;
        if (n < first + (f1 ? 2 : 1)) continue;
        snprintf(f0, FIELD, "%s", tok[first]);
        if (f1) snprintf(f1, FIELD, "%s", tok[first + 1]);
        found = 1;
    }
    fclose(f);
    return found;
}

static void append_log(const char *name, const char *text)
{
    char *path = server_path(name);
    FILE *f = path ? fopen(path, "a") : NULL;
    if (f) { fputs(text, f); fclose(f); }
    free(path);
}

/* ---- file copy --------------------------------------------------------- */

static void sleep_ms(long ms)
{
    struct timespec ts = { ms / 1000, (ms % 1000) * 1000000L };
    while (nanosleep(&ts, &ts) != 0 && errno == EINTR) {}
}

/* Copies <server>/<file> to the save path (UTF-16, '\\' taken as '/'). */
static int copy_file(listener_t listener, uint32_t status, const char *file, const uint16_t *save)
{
    char *src = server_path(file), *dst = to_utf8(save);
    FILE *in = NULL, *out = NULL;
    char *buf = NULL;
    struct stat st;
    int rc = ERR_OK;

    if (!src) { rc = ERR_CONNECTION_FAILED; goto done; }
    if (!dst) { rc = -1; goto done; }
    for (char *p = dst; *p; p++) if (*p == '\\') *p = '/';
    if (stat(src, &st) != 0 || !S_ISREG(st.st_mode) || !(in = fopen(src, "rb"))) {
        rc = ERR_NO_DATA; goto done;
    }
    if (!*dst || !(out = fopen(dst, "wb"))) { rc = ERR_FILE_SAVE; goto done; }

    uint64_t total = (uint64_t)st.st_size, done = 0;
    size_t chunk = total / 20 > 1024 ? (size_t)(total / 20) : 1024;
    if (!(buf = malloc(chunk))) { rc = -1; goto done; }
    if (listener) listener(status, 0, (uint32_t)total);
    while (done < total) {
        if (atomic_load(&g_cancel)) { rc = ERR_CANCELED; break; }
        size_t n = fread(buf, 1, chunk, in);
        if (n == 0) { rc = ERR_CORRUPTION; break; }
        if (fwrite(buf, 1, n, out) != n) { rc = ERR_FILE_SAVE; break; }
        done += n;
        sleep_ms(50);
        if (listener) listener(status, (uint32_t)done, (uint32_t)total);
    }
    if (fclose(out) != 0 && rc == ERR_OK) rc = ERR_FILE_SAVE;
    out = NULL;
    if (rc != ERR_OK) unlink(dst);
done:
    if (in) fclose(in);
    if (out) fclose(out);
    free(buf);
    free(src);
    free(dst);
    return rc;
}

/* ---- exports: program ---------------------------------------------------- */

EXPORT int32_t DownloadWFGUIinfo(listener_t listener, const uint16_t *userAgent)
{
    char version[FIELD], file[FIELD];
    int r = catalogue_find("program", NULL, version, file);
    (void)listener; (void)userAgent;
    pthread_mutex_lock(&g_lock);
    g_prog_valid = r == 1;
    snprintf(g_prog_version, FIELD, "%s", g_prog_valid ? version : "");
    snprintf(g_prog_file, FIELD, "%s", g_prog_valid ? file : "");
    pthread_mutex_unlock(&g_lock);
    return r < 0 ? ERR_CONNECTION_FAILED : r == 0 ? ERR_NO_DATA : ERR_OK;
}

EXPORT uint32_t GetWFGUIversion(uint16_t *buf, int32_t len)
{
    return put_locked(buf, len, g_prog_version);
}

EXPORT int32_t DownloadWFGUIfile(listener_t listener, const uint16_t *userAgent, const uint16_t *saveFileName)
{
    char file[FIELD];
    int valid;
    (void)userAgent;
    atomic_store(&g_cancel, 0);
    pthread_mutex_lock(&g_lock);
    valid = g_prog_valid;
    memcpy(file, g_prog_file, FIELD);
    pthread_mutex_unlock(&g_lock);
    if (!valid) {
        char *probe = server_path("catalogue.txt");
        free(probe);
        return probe ? ERR_NO_DATA : ERR_CONNECTION_FAILED;
    }
    return copy_file(listener, CB_WF_FILE, file, saveFileName);
}

EXPORT int SetCancelConnection(void)
{
    atomic_store(&g_cancel, 1);
    return 1;
}

/* ---- exports: firmware ------------------------------------------------- */

EXPORT int32_t DownloadFiascoInfo(listener_t listener, const uint16_t *userAgent,
                                  const uint16_t *SWVer, const uint16_t *HWVer, const uint16_t *HWRev)
{
    char bits[FIELD], version[FIELD] = "", file[FIELD] = "", size[32] = "";
    char *hw = to_utf8(HWVer);
    int rc, refused = 0, refusal = 0;
    (void)listener; (void)userAgent; (void)SWVer; (void)HWRev;
    if (!hw) return -1;

    int r = catalogue_find("refuse", hw, bits, NULL);
    if (r == 1) {
        refused = 1;
        refusal = (int)strtol(bits, NULL, 10);
    } else if (r == 0 && catalogue_find("firmware", hw, version, file) == 0) {
        refused = 1;
        refusal = 1;                /* unknown hardware id */
    }
    free(hw);

    if (r < 0) {
        rc = ERR_CONNECTION_FAILED;
    } else if (refused) {
        rc = refusal == 1 ? ERR_HW_INVALID : refusal == 2 ? ERR_TIMESTAMP
           : refusal == 4 ? ERR_TOO_MANY : ERR_MULTIPLE;
    } else {
        char *path = server_path(file);
        struct stat st;
        rc = path && stat(path, &st) == 0 && S_ISREG(st.st_mode) ? ERR_OK : ERR_NO_DATA;
        if (rc == ERR_OK) snprintf(size, sizeof size, "%lld", (long long)st.st_size);
        free(path);
    }

    pthread_mutex_lock(&g_lock);
    g_session_open = rc == ERR_OK;
    g_session_error = refused ? refusal : 0;
    if (rc == ERR_OK) {
        memcpy(g_fw_version, version, FIELD);
        memcpy(g_fw_name, file, FIELD);
        memcpy(g_fw_size, size, sizeof size);
    }
    pthread_mutex_unlock(&g_lock);
    return rc;
}

EXPORT uint32_t GetFiascoSize(uint16_t *buf, int32_t len)    { return put_locked(buf, len, g_fw_size); }
EXPORT uint32_t GetFiascoName(uint16_t *buf, int32_t len)    { return put_locked(buf, len, g_fw_name); }
EXPORT uint32_t GetFiascoVersion(uint16_t *buf, int32_t len) { return put_locked(buf, len, g_fw_version); }

EXPORT int32_t DownloadFiascoFile(listener_t listener, const uint16_t *userAgent, const uint16_t *saveFileName)
{
    char file[FIELD];
    int open;
    (void)userAgent;
    atomic_store(&g_cancel, 0);
    pthread_mutex_lock(&g_lock);
    open = g_session_open;
    g_session_open = 0;            /* one download per session */
    memcpy(file, g_fw_name, FIELD);
    pthread_mutex_unlock(&g_lock);

    char *probe = server_path("catalogue.txt");
    free(probe);
    if (!probe) return ERR_CONNECTION_FAILED;
    if (!open) return ERR_SESSION_EXPIRED;
    atomic_store(&g_fw_downloading, 1);
    int rc = copy_file(listener, CB_FIASCO_FILE, file, saveFileName);
    atomic_store(&g_fw_downloading, 0);
    return rc;
}

EXPORT void SendFiascoEndRequest(const uint16_t *userAgent, const uint16_t *statusMessage)
{
    char *status = to_utf8(statusMessage);
    (void)userAgent;
    if (!status) return;
    size_t n = strlen(status);
    char *line = malloc(n + 2);
    if (line) {
        memcpy(line, status, n);
        line[n] = '\n';
        line[n + 1] = 0;
        append_log("end-requests.log", line);
        free(line);
    }
    free(status);
}

EXPORT int32_t GetSessionIdError(void)
{
    pthread_mutex_lock(&g_lock);
    int32_t bits = g_session_error;
    pthread_mutex_unlock(&g_lock);
    return bits;
}

EXPORT void SetProxyServer(int32_t mode, const uint16_t *proxyServer, int32_t port)
{
    char *host = to_utf8(proxyServer);
    if (!host) return;
    size_t n = strlen(host) + 32;
    char *line = malloc(n);
    if (line) {
        snprintf(line, n, "%d %s %d\n", mode, host, port);
        append_log("proxy.log", line);
        free(line);
    }
    free(host);
}

EXPORT int32_t GetFiascoFileDownloading(void)
{
    return atomic_load(&g_fw_downloading) ? 1 : 0;
}
