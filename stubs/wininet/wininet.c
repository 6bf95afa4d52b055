/*
 * Stand-in for wininet.dll's InternetGetConnectedState, which the engine asks before it talks to
 * the social network (FacebookUtils.checkFBConnectivity). It reports a connection when a network
 * interface other than loopback is up, and describes it as a LAN connection (0x02).
 */
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>

#define INTERNET_CONNECTION_LAN 0x02

int InternetGetConnectedState(int *connectionDescription, int reserved)
{
    struct ifaddrs *list, *item;
    int connected = 0;

    (void)reserved;
    if (getifaddrs(&list) != 0)
        return 0;
    for (item = list; item != NULL; item = item->ifa_next)
        if ((item->ifa_flags & IFF_UP) && !(item->ifa_flags & IFF_LOOPBACK))
            connected = 1;
    freeifaddrs(list);
    if (connectionDescription != NULL)
        *connectionDescription = connected ? INTERNET_CONNECTION_LAN : 0;
    return connected;
}
