/* Stand-in for Windows' user32 library: ShowWindow only keeps the window's show state. */
static int shown;

int ShowWindow(void *window, int show)
{
    int was = shown;
    shown = show != 0;
    return was;
}
