/* Stand-in for the EM2800 capture card's button DLL QSWDM.dll: IsBtnPressed returns 1 once for
 * each press of the stand-in button (the trigger file STUB_BUTTON, else /tmp/endoscope-button,
 * which it consumes), else 0. */
#include <stdlib.h>
#include <unistd.h>

unsigned int IsBtnPressed(int param1, int param2)
{
    const char *file = getenv("STUB_BUTTON");
    (void)param1; (void)param2;
    if (!file) file = "/tmp/endoscope-button";
    usleep(20000); /* a device poll takes time; keeps the caller's loop from spinning */
    return unlink(file) == 0 ? 1 : 0;
}
