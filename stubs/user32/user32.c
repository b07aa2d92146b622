/* STAND-IN for Windows' user32.dll, which Linux doesn't have: only the two calls the agent makes
   (RemoteInput.cs), each printing one line of what it was asked. run.sh builds it into
   libuser32.so; Mono finds it through LD_LIBRARY_PATH. */
#include <stdint.h>
#include <stdio.h>

void mouse_event(uint32_t flags, int32_t dx, int32_t dy, int32_t data, uintptr_t extra)
{
    printf("user32: mouse_event flags=0x%x dx=%d dy=%d data=%d\n", flags, dx, dy, data);
    fflush(stdout);
}

void keybd_event(uint8_t key, uint8_t scan, uint32_t flags, uintptr_t extra)
{
    printf("user32: keybd_event key=0x%x scan=%u flags=0x%x\n", key, scan, flags);
    fflush(stdout);
}
