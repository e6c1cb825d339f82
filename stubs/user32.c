/* Stand-in for Windows' user32.dll (GetSystemMenu, AppendMenu) for WindAlarm under Mono
 * on Linux. Mono's X11 windows have no system menu, so there is nothing to add the
 * "Info..." entry to: GetSystemMenu hands back a dummy non-null handle and AppendMenu
 * reports success without doing anything. */
#include <stdint.h>

void *GetSystemMenu(void *hWnd, int bRevert)
{
    (void)hWnd;
    (void)bRevert;
    return (void *)(uintptr_t)0x5157; /* dummy HMENU, never dereferenced */
}

int AppendMenu(void *hMenu, int uFlags, int uIDNewItem, const char *lpNewItem)
{
    (void)hMenu;
    (void)uFlags;
    (void)uIDNewItem;
    (void)lpNewItem; /* may be NULL (MF_SEPARATOR) */
    return 1;
}
