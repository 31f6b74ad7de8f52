/* Stand-in for the two user32.dll calls of AutoClosingMessageBox (Windows only), on libX11:
   FindWindow finds the top-level window with that title (the class name, "#32770" for a message box
   on Windows, has no X11 counterpart and is not compared); SendMessage with WM_CLOSE asks that window
   to close, as a window manager does, with WM_DELETE_WINDOW. Built into libuser32.so, where Mono looks. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>

#define WM_CLOSE 0x0010

static int has_title(Display *display, Window window, const char *title)
{
    Atom type;
    int format, found = 0;
    unsigned long count, after;
    unsigned char *name = NULL;
    Atom atoms[2] = { XInternAtom(display, "_NET_WM_NAME", False), XA_WM_NAME };
    for (int i = 0; i < 2 && !found; i++) {
        if (XGetWindowProperty(display, window, atoms[i], 0, 1024, False, AnyPropertyType,
                               &type, &format, &count, &after, &name) == Success && name != NULL) {
            found = strcmp((char *)name, title) == 0;
            XFree(name);
            name = NULL;
        }
    }
    return found;
}

void *FindWindow(const char *class_name, const char *title)
{
    Display *display = XOpenDisplay(NULL);
    Window root, parent, *children = NULL, found = 0;
    unsigned int count = 0;
    if (display == NULL || title == NULL) {
        if (display != NULL)
            XCloseDisplay(display);
        return NULL;
    }
    if (XQueryTree(display, DefaultRootWindow(display), &root, &parent, &children, &count)) {
        for (unsigned int i = 0; i < count && !found; i++) {
            XWindowAttributes attributes;
            if (XGetWindowAttributes(display, children[i], &attributes) && attributes.map_state == IsViewable
                && has_title(display, children[i], title))
                found = children[i];
        }
        XFree(children);
    }
    XCloseDisplay(display);
    return (void *)(uintptr_t)found;
}

void *SendMessage(void *window, unsigned int message, void *wparam, void *lparam)
{
    Display *display;
    XEvent event;
    if (message != WM_CLOSE || window == NULL || (display = XOpenDisplay(NULL)) == NULL)
        return NULL;
    memset(&event, 0, sizeof event);
    event.xclient.type = ClientMessage;
    event.xclient.window = (Window)(uintptr_t)window;
    event.xclient.message_type = XInternAtom(display, "WM_PROTOCOLS", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = XInternAtom(display, "WM_DELETE_WINDOW", False);
    event.xclient.data.l[1] = CurrentTime;
    XSendEvent(display, event.xclient.window, False, NoEventMask, &event);
    XCloseDisplay(display);
    return NULL;
}
