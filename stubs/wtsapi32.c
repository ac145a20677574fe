/* Stand-in for Windows' WtsApi32.dll session notifications (built into bin/libWtsApi32.so, where Mono
 * looks for "WtsApi32.dll"). Linux sends no session changes to a window, so registering and
 * unregistering a window for them always succeed and nothing is ever sent. */
int WTSRegisterSessionNotification(void *hWnd, unsigned int dwFlags)
{
    return hWnd != 0;
}

int WTSUnRegisterSessionNotification(void *hWnd)
{
    return hWnd != 0;
}
