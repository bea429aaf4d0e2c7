/* Stand-in for user32.dll's FindWindow and SendMessage under Mono's X11 driver, where a
 * Control's Handle is its X window: FindWindow searches the window tree by title (XFetchName);
 * SendMessage carries out WM_CLOSE (WM_DELETE_WINDOW) and WM_LBUTTONDOWN/UP (button events). */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <string.h>
#include <unistd.h>

#define WM_CLOSE 0x0010
#define WM_LBUTTONDOWN 0x0201
#define WM_LBUTTONUP 0x0202

static Display *display;

/* Windows vanish while the tree is walked: their errors are ignored, not fatal. */
static int ignore(Display *d, XErrorEvent *e)
{
    (void)d; (void)e;
    return 0;
}

static Display *dpy(void)
{
    if (!display) display = XOpenDisplay(NULL);
    return display;
}

static Window find(Display *d, Window w, const char *title)
{
    Window root, parent, *kids = NULL, hit = 0;
    unsigned int n, i;
    char *name = NULL;
    if (XFetchName(d, w, &name) && name) {
        int same = strcmp(name, title) == 0;
        XFree(name);
        if (same) return w;
    }
    if (!XQueryTree(d, w, &root, &parent, &kids, &n)) return 0;
    for (i = 0; i < n && !hit; i++) hit = find(d, kids[i], title);
    if (kids) XFree(kids);
    return hit;
}

long FindWindow(const char *className, const char *windowName)
{
    Display *d = dpy();
    XErrorHandler old;
    Window w;
    (void)className;
    usleep(20000); /* keeps a polling caller from flooding the X server */
    if (!d || !windowName) return 0;
    old = XSetErrorHandler(ignore);
    w = find(d, DefaultRootWindow(d), windowName);
    XSync(d, False);
    XSetErrorHandler(old);
    return (long)w;
}

int SendMessage(int hWnd, int msg, int wParam, int lParam)
{
    Display *d = dpy();
    XEvent e;
    (void)wParam;
    if (!d || !hWnd) return 0;
    memset(&e, 0, sizeof e);
    if (msg == WM_CLOSE) {
        e.xclient.type = ClientMessage;
        e.xclient.window = (Window)hWnd;
        e.xclient.message_type = XInternAtom(d, "WM_PROTOCOLS", False);
        e.xclient.format = 32;
        e.xclient.data.l[0] = XInternAtom(d, "WM_DELETE_WINDOW", False);
        e.xclient.data.l[1] = CurrentTime;
    } else if (msg == WM_LBUTTONDOWN || msg == WM_LBUTTONUP) {
        e.xbutton.type = msg == WM_LBUTTONDOWN ? ButtonPress : ButtonRelease;
        e.xbutton.window = (Window)hWnd;
        e.xbutton.root = DefaultRootWindow(d);
        e.xbutton.button = Button1;
        e.xbutton.x = lParam & 0xFFFF;
        e.xbutton.y = (lParam >> 16) & 0xFFFF;
        e.xbutton.same_screen = True;
        e.xbutton.state = msg == WM_LBUTTONUP ? Button1Mask : 0;
    } else {
        return 0;
    }
    XSendEvent(d, (Window)hWnd, False, NoEventMask, &e);
    XFlush(d);
    return 1;
}
