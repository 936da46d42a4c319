/* Stand-in for user32.dll, which does not exist here: a table of open top-level windows by class
 * name. FindWindow, ShowWindowAsync and PostMessage(WM_CLOSE) act on it, IsIconic and IsWindow
 * read it, and OpenWindow lets the player stand-ins open their main window when they start.
 * Each change is written to stderr. Mono loads it as libuser32.so for "user32.dll". */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define MAX_WINDOWS 256
#define WM_CLOSE 0x10

static struct { char cls[128]; int open; int show; } windows[MAX_WINDOWS];
static int count;

static int valid(intptr_t hwnd) { return hwnd > 0 && hwnd <= count && windows[hwnd - 1].open; }

intptr_t OpenWindow(const char *cls)
{
	if (count == MAX_WINDOWS) return 0;
	snprintf(windows[count].cls, sizeof windows[count].cls, "%s", cls);
	windows[count].open = 1;
	windows[count].show = 1;
	fprintf(stderr, "user32: window %d \"%s\" opened\n", count + 1, cls);
	return ++count;
}

intptr_t FindWindow(const char *cls, const char *name)
{
	for (int i = 0; i < count; i++)
		if (windows[i].open && cls && strcmp(windows[i].cls, cls) == 0) return i + 1;
	return 0;
}

int ShowWindowAsync(intptr_t hwnd, int cmd)
{
	if (!valid(hwnd)) return 0;
	windows[hwnd - 1].show = cmd;
	fprintf(stderr, "user32: window %d \"%s\" shown %d\n", (int) hwnd, windows[hwnd - 1].cls, cmd);
	return 1;
}

int PostMessage(intptr_t hwnd, unsigned msg, uintptr_t wparam, intptr_t lparam)
{
	if (!valid(hwnd)) return 0;
	if (msg == WM_CLOSE) {
		windows[hwnd - 1].open = 0;
		fprintf(stderr, "user32: window %d \"%s\" closed\n", (int) hwnd, windows[hwnd - 1].cls);
	}
	return 1;
}

/* Minimized: SW_SHOWMINIMIZED (2), SW_MINIMIZE (6), SW_SHOWMINNOACTIVE (7), SW_FORCEMINIMIZE (11). */
int IsIconic(intptr_t hwnd)
{
	int s = valid(hwnd) ? windows[hwnd - 1].show : -1;
	return s == 2 || s == 6 || s == 7 || s == 11;
}

int IsWindow(intptr_t hwnd) { return valid(hwnd); }
