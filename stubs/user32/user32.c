/*
 * Stand-in for Win32's user32.dll, which Linux does not have: Mono loads this as libuser32.so
 * when the library calls user32.dll. It exports SetCursor only. There is no Win32 cursor here:
 * it keeps the cursor handle it is given and returns the one before, as SetCursor does.
 */
static void *current_cursor;

void *SetCursor(void *cursor)
{
    void *previous = current_cursor;
    current_cursor = cursor;
    return previous;
}
