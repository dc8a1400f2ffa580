/* Stand-in for SendARP of Windows' iphlpapi.dll, the one function gc_commons' GC100 calls.
 * Built as libiphlpapi.so beside the library, where Mono looks for DllImport("iphlpapi.dll").
 * It is not the Windows library: it reads the kernel's neighbour table (/proc/net/arp) and, for
 * an address of this machine, the hardware address of the interface that holds it. */
#include <arpa/inet.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <netinet/in.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <unistd.h>

#define ATF_COMPLETE 0x2
#define ERROR_BAD_NET_NAME 67

static int from_neighbour_table(uint32_t dest, unsigned char *mac)
{
    char line[256], ip[64], hw[64];
    unsigned int flags;
    struct in_addr addr;
    int found = 0;
    FILE *table = fopen("/proc/net/arp", "r");
    if (!table)
        return 0;
    if (fgets(line, sizeof line, table)) { /* the heading */
        while (!found && fgets(line, sizeof line, table)) {
            found = sscanf(line, "%63s %*s %x %63s", ip, &flags, hw) == 3 && (flags & ATF_COMPLETE)
                && inet_aton(ip, &addr) && addr.s_addr == dest
                && sscanf(hw, "%hhx:%hhx:%hhx:%hhx:%hhx:%hhx", &mac[0], &mac[1], &mac[2], &mac[3], &mac[4], &mac[5]) == 6;
        }
    }
    fclose(table);
    return found;
}

/* An address this machine can bind is its own; the interface is the one whose address is dest,
 * else the one whose network holds it (every 127.x.x.x address belongs to lo). */
static int from_own_interface(uint32_t dest, unsigned char *mac)
{
    struct sockaddr_in local = { .sin_family = AF_INET, .sin_addr.s_addr = dest };
    struct ifaddrs *all, *i;
    struct ifreq request;
    const char *name = NULL;
    int found = 0, fd = socket(AF_INET, SOCK_DGRAM, 0);
    if (fd < 0)
        return 0;
    if (bind(fd, (struct sockaddr *)&local, sizeof local) == 0 && getifaddrs(&all) == 0) {
        for (i = all; i; i = i->ifa_next) {
            if (!i->ifa_addr || i->ifa_addr->sa_family != AF_INET || !i->ifa_netmask)
                continue;
            uint32_t addr = ((struct sockaddr_in *)i->ifa_addr)->sin_addr.s_addr;
            uint32_t mask = ((struct sockaddr_in *)i->ifa_netmask)->sin_addr.s_addr;
            if (addr == dest || (!name && (addr & mask) == (dest & mask)))
                name = i->ifa_name;
        }
        if (name) {
            memset(&request, 0, sizeof request);
            strncpy(request.ifr_name, name, IFNAMSIZ - 1);
            if (ioctl(fd, SIOCGIFHWADDR, &request) == 0) {
                memcpy(mac, request.ifr_hwaddr.sa_data, 6);
                found = 1;
            }
        }
        freeifaddrs(all);
    }
    close(fd);
    return found;
}

/* destIp is an IPv4 address in network byte order; srcIp is not used, as on Windows when 0. */
int SendARP(uint32_t destIp, uint32_t srcIp, unsigned char *macAddr, uint32_t *physicalAddrLen)
{
    unsigned char mac[6];
    (void)srcIp;
    if (*physicalAddrLen < 6 || !(from_neighbour_table(destIp, mac) || from_own_interface(destIp, mac)))
        return ERROR_BAD_NET_NAME;
    memcpy(macAddr, mac, 6);
    *physicalAddrLen = 6;
    return 0;
}
