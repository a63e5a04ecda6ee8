/*
 * Stand-in for the two Windows Kernel32.dll clock functions that IpMediaServer, DevAssignment and
 * HmpInterface bind, built by CTI32NetLib.csproj as Kernel32.dll.so: a high-resolution counter
 * read from the monotonic clock, in nanoseconds.
 */
#include <time.h>

int QueryPerformanceCounter(long long *count)
{
    struct timespec now;
    if (clock_gettime(CLOCK_MONOTONIC, &now) != 0)
        return 0;
    *count = (long long)now.tv_sec * 1000000000LL + now.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(long long *frequency)
{
    *frequency = 1000000000LL;
    return 1;
}
