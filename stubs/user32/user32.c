/* Stands in for Windows' user32.dll window queries (GetForegroundWindow, GetWindowText,
 * GetParent, GetAncestor), which do not exist under Mono/Linux. It answers them from the
 * X display named by $DISPLAY (the X input focus), and answers 0 / "" when there is none.
 * Mono reaches it through dllmap.config, copied beside InterceptorModel.dll as its .dll.config.
 * A window handle is an X window id. Build: gcc -shared -fPIC user32.c -lX11 -o libuser32.so */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>

#define GA_ROOT 2

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *dpy;          /* one connection, opened on first use, kept open */
static int (*old_handler)(Display *, XErrorEvent *);
static int failed;

/* A stale or foreign window id gives an X error; it must fail the call, not end the process. */
static int on_error(Display *d, XErrorEvent *e) { (void)d; (void)e; failed = 1; return 0; }

static int enter(void)
{
    pthread_mutex_lock(&lock);
    if (!dpy)
        dpy = XOpenDisplay(NULL);
    if (!dpy) {
        pthread_mutex_unlock(&lock);
        return 0;
    }
    failed = 0;
    old_handler = XSetErrorHandler(on_error);
    return 1;
}

static void leave(void)
{
    XSync(dpy, False);
    XSetErrorHandler(old_handler);
    pthread_mutex_unlock(&lock);
}

static int has_prop(Window w, const char *name)
{
    Atom type = None, a = XInternAtom(dpy, name, False);
    int format;
    unsigned long n, left;
    unsigned char *data = NULL;
    if (XGetWindowProperty(dpy, w, a, 0, 0, False, AnyPropertyType, &type, &format, &n, &left, &data) != Success)
        return 0;
    if (data)
        XFree(data);
    return type != None;
}

static Window parent_of(Window w)
{
    Window root = 0, parent = 0, *kids = NULL;
    unsigned int n;
    if (!XQueryTree(dpy, w, &root, &parent, &kids, &n))
        return 0;
    if (kids)
        XFree(kids);
    return parent;
}

/* A top-level window: a client window the window manager manages (WM_STATE), or, with no
 * window manager, a window whose parent is the root. */
static int is_toplevel(Window w)
{
    Window p = parent_of(w);
    return p && (p == DefaultRootWindow(dpy) || has_prop(w, "WM_STATE"));
}

/* Climbs from w to its top-level window; 0 for the root or an invalid window. */
static Window toplevel_of(Window w)
{
    while (w && w != DefaultRootWindow(dpy) && !is_toplevel(w))
        w = parent_of(w);
    return w == DefaultRootWindow(dpy) ? 0 : w;
}

static Window owner_of(Window w)
{
    Window owner = 0;
    if (!XGetTransientForHint(dpy, w, &owner) || owner == DefaultRootWindow(dpy))
        return 0;
    return owner;
}

/* The title as UTF-8 (what Mono marshals a StringBuilder to with the default CharSet). */
static int title_of(Window w, char *buf, int max)
{
    Atom type = None, utf8 = XInternAtom(dpy, "UTF8_STRING", False);
    int format, len = 0;
    unsigned long n = 0, left;
    unsigned char *data = NULL;
    const char *s = NULL;
    char **list = NULL;
    int count = 0;
    XTextProperty tp = { 0 };

    if (XGetWindowProperty(dpy, w, XInternAtom(dpy, "_NET_WM_NAME", False), 0, 4096, False, utf8,
                           &type, &format, &n, &left, &data) == Success && type == utf8 && data && n)
        s = (const char *)data;
    else if (XGetWMName(dpy, w, &tp) && tp.value && tp.nitems) {
        if (Xutf8TextPropertyToTextList(dpy, &tp, &list, &count) >= Success && count > 0)
            s = list[0];
        else
            s = (const char *)tp.value;
    }
    if (s && max > 0) {
        len = (int)strlen(s);
        if (len > max - 1) {
            len = max - 1;
            while (len > 0 && ((unsigned char)s[len] & 0xC0) == 0x80)  /* don't split a character */
                len--;
        }
        memcpy(buf, s, len);
    }
    if (max > 0)
        buf[len] = 0;
    if (list)
        XFreeStringList(list);
    if (tp.value)
        XFree(tp.value);
    if (data)
        XFree(data);
    return len;
}

intptr_t GetForegroundWindow(void)
{
    Window focus = 0, w = 0;
    int revert;
    if (!enter())
        return 0;
    XGetInputFocus(dpy, &focus, &revert);
    if (focus > PointerRoot)   /* None, PointerRoot and the root itself give 0 */
        w = toplevel_of(focus);
    leave();
    return failed ? 0 : (intptr_t)w;
}

int GetWindowText(intptr_t hwnd, char *buf, int max)
{
    int len;
    if (!buf || max <= 0)
        return 0;
    buf[0] = 0;
    if (!hwnd || !enter())
        return 0;
    len = title_of((Window)hwnd, buf, max);
    leave();
    if (failed)
        buf[0] = 0;
    return failed ? 0 : len;
}

/* A child window gives its parent, a top-level window its owner (WM_TRANSIENT_FOR) or 0. */
intptr_t GetParent(intptr_t hwnd)
{
    Window r = 0;
    if (!hwnd || !enter())
        return 0;
    r = is_toplevel((Window)hwnd) ? owner_of((Window)hwnd) : parent_of((Window)hwnd);
    leave();
    return failed ? 0 : (intptr_t)r;
}

/* Only GA_ROOT, the top-level window; other flags give 0. */
intptr_t GetAncestor(intptr_t hwnd, int flags)
{
    Window r = 0;
    if (!hwnd || !enter())
        return 0;
    if (flags == GA_ROOT)
        r = toplevel_of((Window)hwnd);
    leave();
    return failed ? 0 : (intptr_t)r;
}
