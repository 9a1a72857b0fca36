/* Stand-in for poissonvol, the native solver library that ships beside the TRfemGH plug-in and
 * can't be had here; built by gcc into libpoissonvol.so. It holds only the entry points that
 * SolverHandle calls. Its licence client does the real work: it reads the stored key, takes the
 * device ID and asks the licence server, whose stand-in (licenceserver.c) refuses every device.
 * It holds no solver: with no lease, the library takes no mesh and solves nothing. */
#include <ifaddrs.h>
#include <net/if.h>
#include <netpacket/packet.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

int licenceserver_ask(const char *key, const char *device, char *message, int capacity,
                      int64_t *lease_start, int64_t *lease_end);

/* One solver instance, with the options it was opened with (the components pass none). */
typedef struct {
    int option_count;
} pv_solver;

void *pv_open(int count, const char **options)
{
    pv_solver *solver = calloc(1, sizeof *solver);
    (void)options;
    solver->option_count = count;
    return solver;
}

void pv_close(void *solver) { free(solver); }

/* The device ID: the MAC address of the first network interface other than loopback, as the
 * system gives it; empty where there is none. */
void pv_macaddress(char *address, int capacity)
{
    struct ifaddrs *all, *i;
    int at = 0;
    address[0] = 0;
    if (getifaddrs(&all) != 0) return;
    for (i = all; i; i = i->ifa_next) {
        if (!i->ifa_addr || i->ifa_addr->sa_family != AF_PACKET || (i->ifa_flags & IFF_LOOPBACK)) continue;
        struct sockaddr_ll *link = (struct sockaddr_ll *)i->ifa_addr;
        for (int b = 0; b < link->sll_halen && at + 3 < capacity; b++)
            at += snprintf(address + at, capacity - at, b ? ":%02x" : "%02x", link->sll_addr[b]);
        break;
    }
    freeifaddrs(all);
}

/* The stored key: at most 40 characters of $appdata/TRfem.lic, empty when there is none. */
static void stored_key(char key[41])
{
    const char *appdata = getenv("appdata");
    char path[4096];
    FILE *file;
    key[0] = 0;
    if (!appdata) return;
    snprintf(path, sizeof path, "%s/TRfem.lic", appdata);
    if (!(file = fopen(path, "rb"))) return;
    key[fread(key, 1, 40, file)] = 0;
    fclose(file);
}

/* Asks the licence server for this device's lease: its code and message, and the lease's start
 * and end in .NET ticks (0 without a lease). */
int pv_licence(void *solver, char *message, int capacity, int64_t *lease_start, int64_t *lease_end)
{
    char key[41], device[64];
    (void)solver;
    stored_key(key);
    pv_macaddress(device, sizeof device);
    return licenceserver_ask(key, device, message, capacity, lease_start, lease_end);
}

/* Checks the licence, then would take the mesh. The licence server grants no lease here, so every
 * call answers -1 with the refusal's code and message, and no mesh is taken. */
int pv_allocmesh3(void *solver, const double *xyz, int vertex_count, const int *tets, int tet_count,
                  const int *tetrefs, const double *coefficients, int coefficient_count,
                  const int *hot, int hot_count, const int *cold, int cold_count, double tolerance,
                  int *licence_code, char *message, int capacity)
{
    int64_t lease_start, lease_end;
    *licence_code = pv_licence(solver, message, capacity, &lease_start, &lease_end);
    return -1;
}

/* Writes the solution of the taken mesh, one value per vertex, and returns how many values it
 * wrote: none, since no mesh is taken. */
int pv_solve(void *solver, double *solutions, int capacity) { return 0; }
