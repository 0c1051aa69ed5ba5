/* setcomputername.c -- STAND-IN for kernel32's SetComputerNameA (SANServer.ChangeHostname), built
 * into libkernel32.so by stubs/signin/signin.targets (item SigninKernel32Source). It keeps the name it
 * is told and changes nothing on this machine (on Windows the new name only takes effect at the next
 * start). Returns nonzero, as the call does when it succeeds. */
#include <string.h>

static char kept[256];

int SetComputerNameA(const char *name)
{
    strncpy(kept, name, sizeof kept - 1);
    return 1;
}
