/*
 * Stand-in for the Windows API entries that the programs import, for Mono on Linux:
 * kernel32 GetConsoleWindow and user32 ShowWindow (014 Program.cs).
 * Built into libwin32stub.so (preloaded with LD_PRELOAD, since Mono sends kernel32 imports to its
 * own process) and copied as User32.dll beside the exe. Here no program owns a console window.
 */
#include <stddef.h>

/* No console window: NULL, as Windows answers for a process without one. */
void *GetConsoleWindow(void)
{
    return NULL;
}

/* Only a NULL window can arrive here; nothing was visible before, so the answer is 0 (FALSE). */
int ShowWindow(void *hWnd, int nCmdShow)
{
    (void)hWnd;
    (void)nCmdShow;
    return 0;
}
