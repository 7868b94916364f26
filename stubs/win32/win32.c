/*
 * win32.c - a plain stand-in of the Windows calls (user32, Kernel32) that the
 * scripts make, for running them under Mono on Linux. There are no windows
 * here: it hands out fixed handles and the screen size, nothing more.
 * Mono maps "user32.dll" and "Kernel32.dll" to this library through
 * Assembly-CSharp.dll.config (dllmap). Signatures follow the scripts' DllImports.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdlib.h>
#include <unistd.h>
#include <sys/syscall.h>

#define EXPORT __attribute__((visibility("default")))

/* Fixed, non-zero handles: one for the desktop, one for the program's window. */
#define DESKTOP_HWND ((intptr_t)0x10010)
#define PROGRAM_HWND ((intptr_t)0x20020)

typedef struct { int32_t left, top, right, bottom; } RECT;

/* Called back with (hWnd, lParam); a C# bool marshals as a 4-byte BOOL. */
typedef int32_t (*EnumThreadProc)(intptr_t hwnd, intptr_t lparam);

static int32_t env_int(const char *name, int32_t fallback)
{
    const char *s = getenv(name);
    if (s == NULL || *s == '\0')
        return fallback;
    char *end;
    long v = strtol(s, &end, 10);
    return (*end == '\0' && v > 0 && v <= 1000000) ? (int32_t)v : fallback;
}

/* user32 */

EXPORT intptr_t GetDesktopWindow(void)
{
    return DESKTOP_HWND;
}

/* Declared in the scripts both as returning int and as returning IntPtr;
 * a pointer-sized 1 suits both. The rectangle is the whole screen:
 * SCREEN_WIDTH x SCREEN_HEIGHT, by default 1920 x 1080. */
EXPORT intptr_t GetWindowRect(intptr_t hwnd, RECT *r)
{
    (void)hwnd;
    if (r == NULL)
        return 0;
    r->left = 0;
    r->top = 0;
    r->right = env_int("SCREEN_WIDTH", 1920);
    r->bottom = env_int("SCREEN_HEIGHT", 1080);
    return 1;
}

EXPORT int32_t EnumThreadWindows(int32_t threadId, EnumThreadProc fn, intptr_t lparam)
{
    (void)threadId;
    if (fn != NULL)
        fn(PROGRAM_HWND, lparam);
    return 1;
}

EXPORT int32_t SetForegroundWindow(intptr_t hwnd)
{
    return hwnd != 0 ? 1 : 0;
}

EXPORT intptr_t SetWindowPos(intptr_t hwnd, int32_t insertAfter, int32_t x, int32_t y,
                             int32_t cx, int32_t cy, int32_t flags)
{
    (void)hwnd; (void)insertAfter; (void)x; (void)y; (void)cx; (void)cy; (void)flags;
    return 1;
}

EXPORT int32_t SetWindowText(intptr_t hwnd, const char *text)
{
    (void)hwnd; (void)text;
    return 1;
}

/* Kernel32 */

EXPORT int32_t GetCurrentThreadId(void)
{
    return (int32_t)syscall(SYS_gettid);
}
