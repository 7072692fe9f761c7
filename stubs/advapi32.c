/*
 * Stand-in for advapi32.dll's SetServiceStatus, which Linux has not: the service under
 * mono-service calls it from OnStart. Mono loads this libadvapi32.so in its place. It writes the
 * state it is given (dwCurrentState of the SERVICE_STATUS struct) to standard error and returns
 * success, as the service control manager accepts a status.
 */
#include <stdio.h>

int SetServiceStatus(void *handle, int *status)
{
    (void)handle;
    fprintf(stderr, "SetServiceStatus: state %d\n", status[1]);
    return 1;
}
