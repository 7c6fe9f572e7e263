/* Stand-in for Windows' user32.dll, built as libuser32.so: Linux has no Win32 windows, so
   EnumWindows calls back for none. */
int EnumWindows(void *callback, void *lParam)
{
    return 1;
}
