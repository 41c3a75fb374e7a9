/* Stand-in for the few kernel32, user32 and dwmapi functions the launcher calls, for running it
 * under Mono off Windows. The launcher's build compiles it into libwinapi.so beside the program
 * and App.config's dllmap entries point the DllImports at it.
 * kernel32: CreateHardLink makes a real hard link; OpenProcess, QueryFullProcessImageName and
 * CloseHandle read a process's image path from /proc/<pid>/exe. user32 and dwmapi: ReleaseCapture,
 * SendMessage, DwmSetWindowAttribute and AttachConsole stand in for the window manager and the
 * console and answer success. Strings come as UTF-16, as the declarations marshal them. */
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <unistd.h>

typedef uint16_t wchar16;

/* UTF-16 to UTF-8; 0 when it does not fit. */
static int to_utf8(const wchar16 *in, char *out, size_t size)
{
    size_t n = 0;
    for (; *in; in++) {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++in - 0xDC00);
        char b[4];
        int len = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
        if (len == 1) b[0] = (char)c;
        else {
            for (int i = len - 1; i > 0; i--, c >>= 6) b[i] = (char)(0x80 | (c & 0x3F));
            b[0] = (char)((0xF00 >> len) | c);
        }
        if (n + len >= size) return 0;
        for (int i = 0; i < len; i++) out[n++] = b[i];
    }
    out[n] = 0;
    return 1;
}

/* UTF-8 to UTF-16; the characters written, or -1 when they do not fit with the terminator. */
static int to_utf16(const unsigned char *in, wchar16 *out, int size)
{
    int n = 0;
    while (*in) {
        uint32_t c = *in++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        for (; more > 0 && (*in & 0xC0) == 0x80; more--) c = (c << 6) | (*in++ & 0x3F);
        if (c >= 0x10000) {
            if (n + 2 >= size) return -1;
            out[n++] = (wchar16)(0xD800 + ((c - 0x10000) >> 10));
            out[n++] = (wchar16)(0xDC00 + ((c - 0x10000) & 0x3FF));
        } else {
            if (n + 1 >= size) return -1;
            out[n++] = (wchar16)c;
        }
    }
    out[n] = 0;
    return n;
}

int CreateHardLink(const wchar16 *new_name, const wchar16 *existing, intptr_t security)
{
    char from[PATH_MAX], to[PATH_MAX];
    (void)security;
    if (!to_utf8(existing, from, sizeof from) || !to_utf8(new_name, to, sizeof to)) return 0;
    return link(from, to) == 0;
}
int CreateHardLinkW(const wchar16 *n, const wchar16 *e, intptr_t s) { return CreateHardLink(n, e, s); }

/* The handle is the process id itself: 0 (failure) when the process is gone. */
intptr_t OpenProcess(int rights, int inherit, int pid)
{
    char path[64];
    (void)rights; (void)inherit;
    snprintf(path, sizeof path, "/proc/%d", pid);
    return pid > 0 && access(path, F_OK) == 0 ? pid : 0;
}

int QueryFullProcessImageName(intptr_t process, int flags, wchar16 *name, int *size)
{
    char link_path[64], target[PATH_MAX];
    (void)flags;
    snprintf(link_path, sizeof link_path, "/proc/%d/exe", (int)process);
    ssize_t len = readlink(link_path, target, sizeof target - 1);
    if (len < 0) return 0;
    target[len] = 0;
    int written = to_utf16((const unsigned char *)target, name, *size);
    if (written < 0) return 0;
    *size = written;
    return 1;
}
int QueryFullProcessImageNameW(intptr_t p, int f, wchar16 *n, int *s) { return QueryFullProcessImageName(p, f, n, s); }

int CloseHandle(intptr_t handle) { (void)handle; return 1; }

int AttachConsole(int process_id) { (void)process_id; return 1; }
int ReleaseCapture(void) { return 1; }
int SendMessage(intptr_t window, int message, int wparam, int lparam)
{
    (void)window; (void)message; (void)wparam; (void)lparam;
    return 0;
}
int DwmSetWindowAttribute(intptr_t window, int attribute, const int *value, int size)
{
    (void)window; (void)attribute; (void)value; (void)size;
    return 0; /* S_OK */
}
