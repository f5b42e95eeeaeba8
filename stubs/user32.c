/* Stand-in for Windows' user32 (libuser32.so): PostMessage only, which Form1's grab thread calls.
 * The message goes into the queue of Mono's Windows Forms, so the window's WndProc gets it on its
 * own thread. */
#include "monoembed.h"

void *PostMessage(void *hwnd, unsigned int msg, void *wparam, void *lparam)
{
    int message = (int)msg;
    void *args[4] = { &hwnd, &message, &wparam, &lparam };
    unsigned char *posted = mono_unbox(mono_call("System.Windows.Forms", "System.Windows.Forms", "XplatUI",
                                                 "PostMessage", 4, args));
    return (void *)(size_t)(posted && *posted);
}
