/*
 * Stand-in for Windows' user32.dll: the desktop calls the project P/Invokes (WindowManager: SetParent,
 * MoveWindow; NativeMethods: GetForegroundWindow, GetWindowThreadProcessId; the IntelliSense watchers:
 * SetWinEventHook, UnhookWinEvent, GetClassName, GetWindowText, GetWindowRect). Built into libuser32.so,
 * which Mono loads for "user32.dll". It knows only the windows that the host describes through the
 * user32stub_* calls below; the host also says which window is in front and raises the window events,
 * which reach the registered WinEvent hooks on the caller's thread.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/syscall.h>
#include <time.h>
#include <unistd.h>

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef void (*WINEVENTPROC)(void *hook, uint32_t event, void *hwnd, int32_t idObject, int32_t idChild,
                             uint32_t idEventThread, uint32_t dwmsEventTime);

typedef struct { void *hwnd, *parent; char *cls, *text; RECT rect; uint32_t pid, tid; } Window;
typedef struct { uint32_t min, max, pid; WINEVENTPROC proc; void *handle; } Hook;

#define MAX_HOOKS 16

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Window *windows;
static int window_count;
static Hook hooks[MAX_HOOKS];
static void *foreground;

static Window *find(void *hwnd)
{
    for (int i = 0; i < window_count; i++)
        if (windows[i].hwnd == hwnd)
            return &windows[i];
    return NULL;
}

/* The window's record, made on first use as a window of this process and the calling thread. */
static Window *find_or_add(void *hwnd)
{
    Window *w = find(hwnd);
    if (w)
        return w;
    windows = realloc(windows, (window_count + 1) * sizeof(Window));
    w = &windows[window_count++];
    memset(w, 0, sizeof(Window));
    w->hwnd = hwnd;
    w->pid = (uint32_t)getpid();
    w->tid = (uint32_t)syscall(SYS_gettid);
    return w;
}

static void set_string(char **field, const char *value)
{
    free(*field);
    *field = value ? strdup(value) : NULL;
}

static int copy_string(const char *value, char *buffer, int max)
{
    if (!value || !buffer || max <= 0)
        return 0;
    int n = (int)strlen(value);
    if (n > max - 1)
        n = max - 1;
    memcpy(buffer, value, n);
    buffer[n] = 0;
    return n;
}

/* ---- feeding API for the host ---- */

void user32stub_set_window(void *hwnd, const char *className, const char *text, int32_t left, int32_t top,
                           int32_t right, int32_t bottom)
{
    pthread_mutex_lock(&lock);
    Window *w = find_or_add(hwnd);
    set_string(&w->cls, className);
    set_string(&w->text, text);
    w->rect = (RECT){ left, top, right, bottom };
    pthread_mutex_unlock(&lock);
}

void user32stub_set_text(void *hwnd, const char *text)
{
    pthread_mutex_lock(&lock);
    set_string(&find_or_add(hwnd)->text, text);
    pthread_mutex_unlock(&lock);
}

void user32stub_set_foreground(void *hwnd)
{
    pthread_mutex_lock(&lock);
    if (hwnd)
        find_or_add(hwnd);
    foreground = hwnd;
    pthread_mutex_unlock(&lock);
}

/* Calls every hook whose event range and process take the event. */
void user32stub_raise_event(uint32_t event, void *hwnd, int32_t idObject, int32_t idChild)
{
    Hook called[MAX_HOOKS];
    int count = 0;
    uint32_t pid = 0, tid = 0;
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);

    pthread_mutex_lock(&lock);
    Window *w = find(hwnd);
    if (w) {
        pid = w->pid;
        tid = w->tid;
    }
    for (int i = 0; i < MAX_HOOKS; i++)
        if (hooks[i].proc && event >= hooks[i].min && event <= hooks[i].max && (!hooks[i].pid || hooks[i].pid == pid))
            called[count++] = hooks[i];
    pthread_mutex_unlock(&lock);

    for (int i = 0; i < count; i++)
        called[i].proc(called[i].handle, event, hwnd, idObject, idChild, tid,
                       (uint32_t)(now.tv_sec * 1000 + now.tv_nsec / 1000000));
}

/* ---- user32 ---- */

void *SetWinEventHook(uint32_t eventMin, uint32_t eventMax, void *hmodWinEventProc, WINEVENTPROC proc,
                      uint32_t idProcess, uint32_t idThread, uint32_t flags)
{
    void *hook = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HOOKS && !hook; i++)
        if (!hooks[i].proc) {
            hook = (void *)(intptr_t)(i + 1);
            hooks[i] = (Hook){ eventMin, eventMax, idProcess, proc, hook };
        }
    pthread_mutex_unlock(&lock);
    return hook;
}

int32_t UnhookWinEvent(void *hook)
{
    intptr_t i = (intptr_t)hook - 1;
    if (i < 0 || i >= MAX_HOOKS || !hooks[i].proc)
        return 0;
    pthread_mutex_lock(&lock);
    hooks[i].proc = NULL;
    pthread_mutex_unlock(&lock);
    return 1;
}

int32_t GetClassName(void *hwnd, char *buffer, int32_t max)
{
    pthread_mutex_lock(&lock);
    Window *w = find(hwnd);
    int n = w ? copy_string(w->cls, buffer, max) : 0;
    pthread_mutex_unlock(&lock);
    return n;
}

int32_t GetWindowText(void *hwnd, char *buffer, int32_t max)
{
    pthread_mutex_lock(&lock);
    Window *w = find(hwnd);
    int n = w ? copy_string(w->text, buffer, max) : 0;
    if (!n && buffer && max > 0)
        buffer[0] = 0;
    pthread_mutex_unlock(&lock);
    return n;
}

int32_t GetWindowRect(void *hwnd, RECT *rect)
{
    pthread_mutex_lock(&lock);
    Window *w = find(hwnd);
    if (w)
        *rect = w->rect;
    pthread_mutex_unlock(&lock);
    return w != NULL;
}

void *GetForegroundWindow(void)
{
    pthread_mutex_lock(&lock);
    void *hwnd = foreground;
    pthread_mutex_unlock(&lock);
    return hwnd;
}

uint32_t GetWindowThreadProcessId(void *hwnd, uint32_t *processId)
{
    pthread_mutex_lock(&lock);
    Window *w = find(hwnd);
    uint32_t tid = w ? w->tid : 0;
    if (processId)
        *processId = w ? w->pid : 0;
    pthread_mutex_unlock(&lock);
    return tid;
}

/* Records the new parent and gives back the old one; the real window is not reparented. */
void *SetParent(void *child, void *parent)
{
    pthread_mutex_lock(&lock);
    Window *w = find_or_add(child);
    void *old = w->parent;
    w->parent = parent;
    pthread_mutex_unlock(&lock);
    return old;
}

/* Records the new bounds; the real window is not moved. */
int32_t MoveWindow(void *hwnd, int32_t x, int32_t y, int32_t width, int32_t height, int32_t repaint)
{
    pthread_mutex_lock(&lock);
    find_or_add(hwnd)->rect = (RECT){ x, y, x + width, y + height };
    pthread_mutex_unlock(&lock);
    return 1;
}
