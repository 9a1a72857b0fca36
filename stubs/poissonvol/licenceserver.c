/* Stand-in for the TRfem licence server, which can't be had here. It refuses every device: code
 * 17 ("Pro expired") when a key is stored, 20 ("Free expired") when none is, and no lease. */
#include <stdint.h>
#include <stdio.h>

int licenceserver_ask(const char *key, const char *device, char *message, int capacity,
                      int64_t *lease_start, int64_t *lease_end)
{
    int code = key[0] ? 17 : 20;
    *lease_start = *lease_end = 0;
    snprintf(message, capacity, "The licence server refused this device (%s): %s licence expired.",
             device, code == 17 ? "Pro" : "Free");
    return code;
}
