/*
 * winapi.c - a stand-in of the Windows API for running the updater under Mono on Linux.
 *
 * It provides the few kernel32/user32/ntdll/shell32 functions that
 * update/src/MELVILIA/Common/WinApi.cs declares; mono.config maps those
 * DLL names to this library. Failing functions set errno to the Windows error
 * number, which Mono hands to Marshal.GetLastWin32Error() (SetLastError = true).
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND     2
#define ERROR_PATH_NOT_FOUND     3
#define ERROR_ACCESS_DENIED      5
#define ERROR_INVALID_HANDLE     6
#define ERROR_NOT_ENOUGH_MEMORY  8
#define ERROR_INVALID_PARAMETER  87
#define ERROR_MOD_NOT_FOUND      126
#define ERROR_PROC_NOT_FOUND     127
#define ERROR_ALREADY_EXISTS     183

#define FILE_MAP_WRITE 0x0002

#define WM_COPYDATA     0x004A
#define EM_FORMATRANGE  (0x0400 + 57)
#define EM_GETSCROLLPOS (0x0400 + 221)

/* UTF-16 (host byte order) to a malloc'd UTF-8 string; NULL in gives NULL out. */
static char *utf16_to_utf8(const uint16_t *s)
{
    size_t n = 0, i, o = 0;
    char *out;

    if (s == NULL)
        return NULL;
    while (s[n])
        n++;
    out = malloc(n * 3 + 1); /* a unit never takes more than 3 bytes; a pair takes 4 for 2 units */
    if (out == NULL)
        return NULL;
    for (i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c <= 0xDBFF && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] <= 0xDFFF) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
            i++;
        } else if (c >= 0xD800 && c <= 0xDFFF) {
            c = 0xFFFD; /* lone surrogate */
        }
        if (c < 0x80) {
            out[o++] = (char)c;
        } else if (c < 0x800) {
            out[o++] = (char)(0xC0 | (c >> 6));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[o++] = (char)(0xE0 | (c >> 12));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[o++] = (char)(0xF0 | (c >> 18));
            out[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[o] = '\0';
    return out;
}

/* A POSIX errno as the nearest Windows error number. */
static int win_error(int e)
{
    switch (e) {
    case ENOENT:  return ERROR_FILE_NOT_FOUND;
    case EACCES:
    case EPERM:   return ERROR_ACCESS_DENIED;
    case EBADF:   return ERROR_INVALID_HANDLE;
    case ENOMEM:
    case ENOSPC:  return ERROR_NOT_ENOUGH_MEMORY;
    default:      return ERROR_INVALID_PARAMETER;
    }
}

/* ---- kernel32: modules ---- */

void *LoadLibraryW(const uint16_t *name)
{
    char *path = utf16_to_utf8(name);
    void *h = NULL;

    if (path == NULL) {
        errno = ERROR_MOD_NOT_FOUND;
        return NULL;
    }
    if (strcasecmp(path, "kernel32.dll") == 0 || strcasecmp(path, "kernel32") == 0) {
        static const char here; /* any object of this library, to find its path */
        Dl_info info;
        if (dladdr(&here, &info) && info.dli_fname)
            h = dlopen(info.dli_fname, RTLD_NOW);
    } else {
        h = dlopen(path, RTLD_NOW);
    }
    free(path);
    if (h == NULL)
        errno = ERROR_MOD_NOT_FOUND;
    return h;
}

void *GetProcAddress(void *module, const char *name)
{
    void *p = NULL;

    if (name != NULL)
        p = dlsym(module ? module : RTLD_DEFAULT, name);
    if (p == NULL)
        errno = ERROR_PROC_NOT_FOUND;
    return p;
}

/* ---- kernel32: disk space ---- */

int GetDiskFreeSpaceExW(const uint16_t *dir, uint64_t *freeAvail, uint64_t *total, uint64_t *totalFree)
{
    char *path = dir ? utf16_to_utf8(dir) : strdup(".");
    struct statvfs st;
    char *p;
    int ok;

    if (path == NULL) {
        errno = ERROR_PATH_NOT_FOUND;
        return 0;
    }
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    ok = statvfs(path[0] ? path : ".", &st) == 0;
    free(path);
    if (!ok) {
        errno = ERROR_PATH_NOT_FOUND;
        return 0;
    }
    if (freeAvail)
        *freeAvail = (uint64_t)st.f_bavail * st.f_frsize;
    if (total)
        *total = (uint64_t)st.f_blocks * st.f_frsize;
    if (totalFree)
        *totalFree = (uint64_t)st.f_bfree * st.f_frsize;
    return 1;
}

/* ---- kernel32: named file mappings (POSIX shared memory) ---- */

/* A handle is fd + 1, so that it is never NULL. */
#define HANDLE_FD(h) ((int)((intptr_t)(h) - 1))
#define FD_HANDLE(fd) ((void *)((intptr_t)(fd) + 1))

/* "/winapi_" + name, '/' and '\\' turned into '_'; malloc'd. */
static char *shm_name(const uint16_t *name)
{
    char *u = utf16_to_utf8(name), *s, *p;

    if (u == NULL)
        return NULL;
    s = malloc(strlen(u) + 9);
    if (s != NULL) {
        strcpy(s, "/winapi_");
        strcat(s, u);
        for (p = s + 1; *p; p++)
            if (*p == '/' || *p == '\\')
                *p = '_';
    }
    free(u);
    return s;
}

void *CreateFileMappingW(void *hFile, void *attrs, uint32_t protect, uint32_t sizeHigh, uint32_t sizeLow,
                         const uint16_t *name)
{
    static unsigned anon;
    off_t size = (off_t)(((uint64_t)sizeHigh << 32) | sizeLow);
    char buf[64], *n;
    struct stat st;
    int fd, existed;

    (void)attrs;
    (void)protect;
    if (hFile != (void *)(intptr_t)-1) { /* only paging-file backed mappings here */
        errno = ERROR_INVALID_HANDLE;
        return NULL;
    }
    if (name != NULL) {
        n = shm_name(name);
    } else {
        snprintf(buf, sizeof buf, "/winapi_anon_%d_%u", (int)getpid(), __sync_fetch_and_add(&anon, 1));
        n = strdup(buf);
    }
    if (n == NULL) {
        errno = ERROR_NOT_ENOUGH_MEMORY;
        return NULL;
    }
    fd = shm_open(n, O_RDWR | O_CREAT | O_EXCL, 0600);
    existed = fd < 0 && errno == EEXIST;
    if (existed)
        fd = shm_open(n, O_RDWR, 0600);
    if (fd >= 0 && name == NULL)
        shm_unlink(n);
    free(n);
    if (fd < 0) {
        errno = win_error(errno);
        return NULL;
    }
    if (fstat(fd, &st) != 0 || (st.st_size < size && ftruncate(fd, size) != 0)) {
        int e = errno;
        close(fd);
        errno = win_error(e);
        return NULL;
    }
    errno = existed ? ERROR_ALREADY_EXISTS : 0;
    return FD_HANDLE(fd);
}

void *OpenFileMappingW(uint32_t access, int inherit, const uint16_t *name)
{
    char *n;
    int fd;

    (void)access;
    (void)inherit;
    if (name == NULL) {
        errno = ERROR_INVALID_PARAMETER;
        return NULL;
    }
    n = shm_name(name);
    if (n == NULL) {
        errno = ERROR_NOT_ENOUGH_MEMORY;
        return NULL;
    }
    fd = shm_open(n, O_RDWR, 0600);
    free(n);
    if (fd < 0) {
        errno = win_error(errno);
        return NULL;
    }
    return FD_HANDLE(fd);
}

#define MAX_VIEWS 256
static struct { void *addr; size_t len; } views[MAX_VIEWS];
static pthread_mutex_t views_lock = PTHREAD_MUTEX_INITIALIZER;

void *MapViewOfFile(void *h, uint32_t access, uint32_t offHigh, uint32_t offLow, size_t bytes)
{
    int fd = HANDLE_FD(h), prot = PROT_READ, i;
    off_t off = (off_t)(((uint64_t)offHigh << 32) | offLow);
    struct stat st;
    void *addr;

    if (h == NULL || fstat(fd, &st) != 0) {
        errno = ERROR_INVALID_HANDLE;
        return NULL;
    }
    if (access & FILE_MAP_WRITE)
        prot |= PROT_WRITE;
    if (bytes == 0) {
        if (st.st_size <= off) {
            errno = ERROR_INVALID_PARAMETER;
            return NULL;
        }
        bytes = (size_t)(st.st_size - off);
    } else if (st.st_size < off + (off_t)bytes && ftruncate(fd, off + (off_t)bytes) != 0) {
        errno = win_error(errno); /* grow, so reading past the old end gives zeros, not SIGBUS */
        return NULL;
    }
    addr = mmap(NULL, bytes, prot, MAP_SHARED, fd, off);
    if (addr == MAP_FAILED) {
        errno = win_error(errno);
        return NULL;
    }
    pthread_mutex_lock(&views_lock);
    for (i = 0; i < MAX_VIEWS && views[i].addr != NULL; i++)
        ;
    if (i < MAX_VIEWS) {
        views[i].addr = addr;
        views[i].len = bytes;
    }
    pthread_mutex_unlock(&views_lock);
    if (i == MAX_VIEWS) {
        munmap(addr, bytes);
        errno = ERROR_NOT_ENOUGH_MEMORY;
        return NULL;
    }
    return addr;
}

int UnmapViewOfFile(void *addr)
{
    size_t len = 0;
    int i;

    pthread_mutex_lock(&views_lock);
    for (i = 0; i < MAX_VIEWS; i++) {
        if (addr != NULL && views[i].addr == addr) {
            len = views[i].len;
            views[i].addr = NULL;
            break;
        }
    }
    pthread_mutex_unlock(&views_lock);
    if (len == 0 || munmap(addr, len) != 0) {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    return 1;
}

int CloseHandle(void *h)
{
    if (h == NULL || h == (void *)(intptr_t)-1 || close(HANDLE_FD(h)) != 0) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    return 1;
}

/* ---- user32: no host window here ---- */

int SendMessageW(void *hwnd, uint32_t msg, uintptr_t wParam, intptr_t lParam)
{
    (void)hwnd;
    (void)wParam;
    switch (msg) {
    case EM_FORMATRANGE: {
        /* FORMATRANGE: hdc, hdcTarget, RECT rc, RECT rcPage, CHARRANGE chrg; all laid out. */
        const char *fr = (const char *)lParam;
        int32_t cpMax;
        if (fr == NULL)
            return 0;
        memcpy(&cpMax, fr + 2 * sizeof(void *) + 8 * sizeof(int32_t) + sizeof(int32_t), sizeof cpMax);
        return cpMax;
    }
    case EM_GETSCROLLPOS: {
        int32_t *pt = (int32_t *)lParam;
        if (pt == NULL)
            return 0;
        pt[0] = 0;
        pt[1] = 0;
        return 1;
    }
    case WM_COPYDATA: /* no window can take it */
    default:
        return 0;
    }
}

int GetScrollRange(void *hwnd, int bar, int *min, int *max)
{
    (void)hwnd;
    (void)bar;
    if (min)
        *min = 0;
    if (max)
        *max = 0;
    return 1;
}

/* ---- ntdll ---- */

int RtlGetVersion(void *info)
{
    int32_t *v = info; /* size, major, minor, build, platformId, ... */

    if (v == NULL)
        return (int)0xC000000D; /* STATUS_INVALID_PARAMETER */
    v[1] = 10;
    v[2] = 0;
    v[3] = 19045;
    v[4] = 2;
    return 0;
}

/* ---- shell32 ---- */

void SHChangeNotify(int eventId, unsigned flags, void *item1, void *item2)
{
    /* no shell here to notify */
    (void)eventId;
    (void)flags;
    (void)item1;
    (void)item2;
}
