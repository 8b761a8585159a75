/* Stand-in for Windows' user32: the focus, and messages handed to the window procedure that a
   window's owner installed with SetWindowLongPtr(hWnd, GWLP_WNDPROC, proc). */
#include <stdlib.h>
#include <string.h>

#define GWLP_WNDPROC -4

typedef int (*WndProc)(int hWnd, int msg, int wParam, int lParam);

static WndProc *procs;
static int size;
static int focus;

WndProc SetWindowLongPtr(int hWnd, int index, WndProc proc) {
	if (index != GWLP_WNDPROC || hWnd <= 0)
		return NULL;
	if (hWnd > size) {
		procs = realloc(procs, hWnd * sizeof *procs);
		memset(procs + size, 0, (hWnd - size) * sizeof *procs);
		size = hWnd;
	}
	WndProc old = procs[hWnd - 1];
	procs[hWnd - 1] = proc;
	return old;
}

int SendMessage(int hWnd, int msg, int wParam, int lParam) {
	return hWnd > 0 && hWnd <= size && procs[hWnd - 1] ? procs[hWnd - 1](hWnd, msg, wParam, lParam) : 0;
}

int SetFocus(int hWnd) {
	int old = focus;
	focus = hWnd;
	return old;
}

int GetFocus(void) {
	return focus;
}
