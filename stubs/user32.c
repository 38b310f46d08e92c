/* Stand-in for the Windows user32.dll: ShowWindow on the console "window" of kernel32.c. */
#include <stdint.h>

static int visible = 1;

/* Returns whether the window was visible before the call; SW_HIDE (0) hides it. */
int ShowWindow(void *hWnd, int nCmdShow)
{
	int was = hWnd && visible;
	if (hWnd)
		visible = nCmdShow != 0;
	return was;
}
