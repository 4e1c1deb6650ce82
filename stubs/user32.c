/*
 * Stand-in for user32 under Mono on Linux: ReleaseCapture and SendMessage, which MainForm calls
 * to drag its borderless window. There is no window manager here to move the window, so both
 * return without error. Built as libuser32.so beside Launcher.exe on hosts other than Windows
 * (src/Launcher.csproj).
 */
#include <stdint.h>

int ReleaseCapture(void)
{
	return 1;
}

intptr_t SendMessage(void *window, int message, intptr_t wparam, intptr_t lparam)
{
	return 0;
}
