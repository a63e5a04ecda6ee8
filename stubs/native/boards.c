/*
 * Plain stand-in for the boards' runtime libraries that the engine's auto configuration
 * (SystemResources) discovers boards with: libsrlmt.dll (SRLGetAllPhysicalBoards,
 * SRLGetVirtualBoardsOnPhysicalBoard, SRLGetSubDevicesOnVirtualBoard) and libgc.dll (gc_OpenEx,
 * gc_Close), built by CTI32NetLib.csproj as libsrlmt.dll.so and libgc.dll.so. There are no boards
 * here: it answers from a device inventory, a text file that the environment variable
 * CTI32_BOARDS names, one entry a line ('#' starts a comment):
 *   physical <AUID>            a physical board
 *   virtual <name> <type>      a virtual board on the last physical board
 *   device <name> <type>       a sub-device of the last virtual board
 *   ipt <name> <timeslots>     an IP board, opened as ":N_<name>:P_IP", whose timeslots
 *                              <name>T1, <name>T2, ... open as ":N_<name>T<n>:P_SIP"
 * A type is an SRL device type without its TYPE_R4_ prefix (VOX_BOARD, VOX_CHANNEL, ...) or its
 * number. Without the variable or the file there are no boards.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ESR_NOERR 0
#define ESR_INSUFBUF 15

typedef struct __attribute__((packed))
{
    char name[12];
    int type;
} SRLDEVICEINFO;

struct entry
{
    char kind; /* 'p'hysical, 'v'irtual, 'd'evice, 'i'pt */
    char name[12];
    int value; /* AUID, device type, or timeslot count */
    int parent;
};

static struct entry *entries;
static int count, loaded, nextLinedev;

static const struct { const char *name; int value; } types[] = {
    {"VOX_BOARD", 501}, {"VOX_CHANNEL", 502}, {"DTI_BOARD", 503}, {"DTI_TIMESLOT", 504},
    {"MSI_BOARD", 505}, {"MSI_STATION", 506}, {"FAX_BOARD", 507}, {"FAX_CHANNEL", 508},
    {"DCB_BOARD", 514}, {"IPT_BOARD", 525}, {"IPT_TIMESLOT", 526}, {"IPM_BOARD", 527},
    {"IPM_CHANNEL", 528}, {"DCB_DSP", 529}, {"MM_BOARD", 534}, {"MM_CHANNEL", 535}, {"CNF_BOARD", 536},
};

static int type_value(const char *s)
{
    for (size_t i = 0; i < sizeof types / sizeof types[0]; i++)
        if (strcmp(s, types[i].name) == 0)
            return types[i].value;
    return atoi(s);
}

static void load(void)
{
    const char *path = getenv("CTI32_BOARDS");
    FILE *f;
    char line[256], kind[16], name[64], arg[64];
    int physical = -1, virtualBoard = -1;

    if (loaded)
        return;
    loaded = 1;
    if (path == NULL || (f = fopen(path, "r")) == NULL)
        return;
    while (fgets(line, sizeof line, f))
    {
        char *comment = strchr(line, '#');
        int n;
        struct entry e = {0};
        if (comment)
            *comment = 0;
        n = sscanf(line, "%15s %63s %63s", kind, name, arg);
        if (n < 2)
            continue;
        strncpy(e.name, name, sizeof e.name - 1);
        if (strcmp(kind, "physical") == 0)
        {
            e.kind = 'p';
            e.value = atoi(name);
            physical = count;
        }
        else if (strcmp(kind, "virtual") == 0 && n == 3)
        {
            e.kind = 'v';
            e.value = type_value(arg);
            e.parent = physical;
            virtualBoard = count;
        }
        else if (strcmp(kind, "device") == 0 && n == 3)
        {
            e.kind = 'd';
            e.value = type_value(arg);
            e.parent = virtualBoard;
        }
        else if (strcmp(kind, "ipt") == 0 && n == 3)
        {
            e.kind = 'i';
            e.value = atoi(arg);
        }
        else
            continue;
        entries = realloc(entries, (count + 1) * sizeof *entries);
        entries[count++] = e;
    }
    fclose(f);
}

/*
 * The count-first protocol: with no buffer, or one too small, the count is written and
 * ESR_INSUFBUF returned (ESR_NOERR when there is nothing); otherwise the buffer is filled.
 */
static int answer(char kind, int parent, int *num, SRLDEVICEINFO *devices, int *ids)
{
    int n = 0;
    for (int i = 0; i < count; i++)
        if (entries[i].kind == kind && (kind == 'p' || entries[i].parent == parent))
            n++;
    if ((devices == NULL && ids == NULL) || *num < n)
    {
        *num = n;
        return n > 0 ? ESR_INSUFBUF : ESR_NOERR;
    }
    n = 0;
    for (int i = 0; i < count; i++)
    {
        if (entries[i].kind != kind || (kind != 'p' && entries[i].parent != parent))
            continue;
        if (ids)
            ids[n] = entries[i].value;
        else
        {
            memcpy(devices[n].name, entries[i].name, sizeof devices[n].name);
            devices[n].type = entries[i].value;
        }
        n++;
    }
    *num = n;
    return ESR_NOERR;
}

int SRLGetAllPhysicalBoards(int *num, int *ids)
{
    load();
    return answer('p', 0, num, NULL, ids);
}

int SRLGetVirtualBoardsOnPhysicalBoard(int auid, int *num, SRLDEVICEINFO *devices)
{
    load();
    for (int i = 0; i < count; i++)
        if (entries[i].kind == 'p' && entries[i].value == auid)
            return answer('v', i, num, devices, NULL);
    *num = 0;
    return ESR_NOERR;
}

int SRLGetSubDevicesOnVirtualBoard(const char *name, int *num, SRLDEVICEINFO *devices)
{
    load();
    for (int i = 0; i < count; i++)
        if (entries[i].kind == 'v' && strcmp(entries[i].name, name) == 0)
            return answer('d', i, num, devices, NULL);
    *num = 0;
    return ESR_NOERR;
}

/* Opens ":N_<ipt board>:P_IP" or ":N_<ipt board>T<n>:P_SIP" when the inventory has it. */
int gc_OpenEx(int *linedev, const char *openname, int mode, void *usrattr)
{
    char name[64], protocol[16];
    load();
    if (sscanf(openname, ":N_%63[^:]:P_%15s", name, protocol) != 2)
        return -1;
    for (int i = 0; i < count; i++)
    {
        size_t length = strlen(entries[i].name);
        int timeslot;
        if (entries[i].kind != 'i' || strncmp(name, entries[i].name, length) != 0)
            continue;
        if ((strcmp(protocol, "IP") == 0 && name[length] == 0)
            || (strcmp(protocol, "SIP") == 0 && sscanf(name + length, "T%d", &timeslot) == 1
                && timeslot >= 1 && timeslot <= entries[i].value))
        {
            *linedev = ++nextLinedev;
            return 0;
        }
    }
    return -1;
}

int gc_Close(int linedev)
{
    return 0;
}
