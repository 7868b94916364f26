/*
 * winpath.c - a plain stand-in of Windows path handling for running the
 * scripts under Mono on Linux. Loaded with LD_PRELOAD into the mono process,
 * it wraps libc's file-open (and access) calls so that native code (libgdiplus saving a
 * PNG, Mono's serial port, ffmpeg) accepts the Windows paths the scripts build, as
 * MONO_IOMAP does for managed code. Rule: a path holding a backslash loses a
 * leading "\\.\" and has every backslash turned into '/'; any other path
 * passes through untouched.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <fcntl.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/types.h>

#define EXPORT __attribute__((visibility("default")))

/* Returns the path to use: the original pointer when it needs no change,
 * otherwise a malloc'd copy that the caller frees. */
static const char *map_path(const char *path)
{
    if (path == NULL || strchr(path, '\\') == NULL)
        return path;
    if (strncmp(path, "\\\\.\\", 4) == 0)
        path += 4;
    char *p = strdup(path);
    if (p == NULL)
        return path;
    for (char *c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

static void unmap_path(const char *orig, const char *mapped)
{
    /* mapped is either orig itself, orig + 4 (strdup failed) or a copy */
    if (mapped != orig && mapped != orig + 4)
        free((void *)mapped);
}

#define NEXT(name) \
    static __typeof__(name) *next_##name; \
    if (next_##name == NULL) next_##name = (__typeof__(name) *)dlsym(RTLD_NEXT, #name)

/* open(2) family: the mode argument is there only with O_CREAT or O_TMPFILE. */
static int needs_mode(int flags)
{
    return (flags & O_CREAT) || (flags & O_TMPFILE) == O_TMPFILE;
}

EXPORT int open(const char *path, int flags, ...)
{
    mode_t mode = 0;
    if (needs_mode(flags)) {
        va_list ap;
        va_start(ap, flags);
        mode = va_arg(ap, mode_t);
        va_end(ap);
    }
    NEXT(open);
    const char *m = map_path(path);
    int r = next_open(m, flags, mode);
    unmap_path(path, m);
    return r;
}

EXPORT int open64(const char *path, int flags, ...)
{
    mode_t mode = 0;
    if (needs_mode(flags)) {
        va_list ap;
        va_start(ap, flags);
        mode = va_arg(ap, mode_t);
        va_end(ap);
    }
    NEXT(open64);
    const char *m = map_path(path);
    int r = next_open64(m, flags, mode);
    unmap_path(path, m);
    return r;
}

EXPORT int openat(int dirfd, const char *path, int flags, ...)
{
    mode_t mode = 0;
    if (needs_mode(flags)) {
        va_list ap;
        va_start(ap, flags);
        mode = va_arg(ap, mode_t);
        va_end(ap);
    }
    NEXT(openat);
    const char *m = map_path(path);
    int r = next_openat(dirfd, m, flags, mode);
    unmap_path(path, m);
    return r;
}

EXPORT int openat64(int dirfd, const char *path, int flags, ...)
{
    mode_t mode = 0;
    if (needs_mode(flags)) {
        va_list ap;
        va_start(ap, flags);
        mode = va_arg(ap, mode_t);
        va_end(ap);
    }
    NEXT(openat64);
    const char *m = map_path(path);
    int r = next_openat64(dirfd, m, flags, mode);
    unmap_path(path, m);
    return r;
}

/* Fortified callers (-D_FORTIFY_SOURCE, as Debian builds) reach these
 * instead of open when the flags are not known at compile time;
 * libMonoPosixHelper imports __open_2. */
int __open_2(const char *path, int flags);
EXPORT int __open_2(const char *path, int flags)
{
    NEXT(__open_2);
    const char *m = map_path(path);
    int r = next___open_2(m, flags);
    unmap_path(path, m);
    return r;
}

int __open64_2(const char *path, int flags);
EXPORT int __open64_2(const char *path, int flags)
{
    NEXT(__open64_2);
    const char *m = map_path(path);
    int r = next___open64_2(m, flags);
    unmap_path(path, m);
    return r;
}

EXPORT FILE *fopen(const char *path, const char *mode)
{
    NEXT(fopen);
    const char *m = map_path(path);
    FILE *r = next_fopen(m, mode);
    unmap_path(path, m);
    return r;
}

EXPORT FILE *fopen64(const char *path, const char *mode)
{
    NEXT(fopen64);
    const char *m = map_path(path);
    FILE *r = next_fopen64(m, mode);
    unmap_path(path, m);
    return r;
}

/* ffmpeg looks for its numbered input frames with access() before it opens them. */
EXPORT int access(const char *path, int mode)
{
    NEXT(access);
    const char *m = map_path(path);
    int r = next_access(m, mode);
    unmap_path(path, m);
    return r;
}
