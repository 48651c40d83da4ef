/*
 * STAND-IN, not the real thing: Windows' setupapi.dll, hid.dll and kernel32.dll calls that
 * Solnolor.Net's Win32Usb makes, and the SolnoLor USB keys behind them. Mono loads this library in
 * their place through the dllmap in Solnolor.Net.dll.config.
 *
 * Each file in the folder that the environment variable SOLNOLOR_KEYS names is one plugged-in key;
 * adding or removing a file is plugging or unplugging it. A key file is plain text:
 *     pin 4029 35433 0 0          the four 16-bit passwords of its pin
 *     id 1001                     the hardware ID, 4 bytes at the ID address (480)
 *     mem PASSWORD1%0APASSWORD2   the memory from address 0 up to the ID, %XX for any byte
 * The key answers feature reports as the command table in enmAppCommand's comments says; what it
 * writes is kept in its file. Its logon lasts as long as the opened handle.
 */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define FRAME_LEN 45            /* cmd, channel, 40 data bytes, random (2), BCC */
#define RESPONSE_LEN 46         /* channel, channel error, command error, 40 data bytes, random (2), BCC */
#define MASKED_LEN 24
#define ID_ADDR 480
#define MEM_SIZE (ID_ADDR + 4)
#define MAX_STORAGE 16
#define DEVICE_PREFIX "\\\\?\\hid#vid_0403&pid_c580#"

enum { CMD_LOGON = 0x11, CMD_LOGOFF = 0x12, CMD_READ = 0x21, CMD_WRITE = 0x22 };
enum { ERRORINFOUPW = 0x02, ERRORCMDPROC = 0x03, ERRORINFORIGHT = 0x04, ERRORINFOBCC = 0x08 };
enum { LEVEL_USER = 1, LEVEL_ANONYMOUS = 2 };

typedef struct { int count; char **names; } device_set;
typedef struct { int size; unsigned char guid[16]; int flags; void *reserved; } interface_data;
typedef struct { char path[4096]; int level; int pending; unsigned char response[RESPONSE_LEN]; } device;
typedef struct { unsigned int pin[4]; unsigned char mem[MEM_SIZE]; } key;

static const char *keys_folder(void) { return getenv("SOLNOLOR_KEYS"); }

static int by_name(const void *a, const void *b) { return strcmp(*(char *const *)a, *(char *const *)b); }

void *SetupDiGetClassDevs(void *guid, const char *enumerator, void *parent, int flags)
{
    device_set *set = calloc(1, sizeof(device_set));
    DIR *dir = keys_folder() ? opendir(keys_folder()) : NULL;
    struct dirent *entry;
    while (dir && (entry = readdir(dir)) != NULL) {
        if (entry->d_name[0] == '.' || entry->d_type == DT_DIR) continue;
        set->names = realloc(set->names, (set->count + 1) * sizeof(char *));
        set->names[set->count++] = strdup(entry->d_name);
    }
    if (dir) closedir(dir);
    qsort(set->names, set->count, sizeof(char *), by_name);
    return set;
}

int SetupDiEnumDeviceInterfaces(device_set *set, void *info, void *guid, unsigned int index, interface_data *data)
{
    if ((int)index >= set->count) return 0;
    memcpy(data->guid, guid, 16);
    data->reserved = (void *)(size_t)index;
    return 1;
}

int SetupDiGetDeviceInterfaceDetail(device_set *set, interface_data *data, char *detail, unsigned int size,
                                    unsigned int *required, void *info)
{
    const char *name = set->names[(size_t)data->reserved];
    *required = 4 + strlen(DEVICE_PREFIX) + strlen(name) + 1;
    if (detail == NULL || size < *required) return 0;
    sprintf(detail + 4, "%s%s", DEVICE_PREFIX, name);
    return 1;
}

int SetupDiDestroyDeviceInfoList(device_set *set)
{
    for (int i = 0; i < set->count; i++) free(set->names[i]);
    free(set->names);
    free(set);
    return 1;
}

void *CreateFile(const char *name, unsigned int access, unsigned int share, void *security, unsigned int disposition,
                 unsigned int flags, void *template_file)
{
    if (keys_folder() == NULL || strncmp(name, DEVICE_PREFIX, strlen(DEVICE_PREFIX)) != 0) return (void *)-1;
    device *dev = calloc(1, sizeof(device));
    snprintf(dev->path, sizeof dev->path, "%s/%s", keys_folder(), name + strlen(DEVICE_PREFIX));
    dev->level = LEVEL_ANONYMOUS;
    return dev;
}

int CloseHandle(device *dev)
{
    free(dev);
    return 1;
}

static int load_key(const char *path, key *k)
{
    char line[4096];
    FILE *f = fopen(path, "r");
    if (f == NULL) return 0;
    memset(k, 0, sizeof *k);
    while (fgets(line, sizeof line, f)) {
        unsigned int id;
        line[strcspn(line, "\r\n")] = 0;
        if (sscanf(line, "pin %u %u %u %u", &k->pin[0], &k->pin[1], &k->pin[2], &k->pin[3]) == 4) continue;
        if (sscanf(line, "id %u", &id) == 1) {
            for (int i = 0; i < 4; i++) k->mem[ID_ADDR + i] = (unsigned char)(id >> (8 * i));
        } else if (strncmp(line, "mem ", 4) == 0) {
            unsigned int byte, n = 0;
            for (char *p = line + 4; *p && n < ID_ADDR; n++) {
                if (*p == '%' && sscanf(p + 1, "%2x", &byte) == 1) { k->mem[n] = (unsigned char)byte; p += 3; }
                else k->mem[n] = (unsigned char)*p++;
            }
        }
    }
    fclose(f);
    return 1;
}

static int save_key(const char *path, const key *k)
{
    int end = ID_ADDR;
    FILE *f = fopen(path, "w");
    if (f == NULL) return 0;
    while (end > 0 && k->mem[end - 1] == 0) end--;
    fprintf(f, "pin %u %u %u %u\nid %u\nmem ", k->pin[0], k->pin[1], k->pin[2], k->pin[3],
            k->mem[ID_ADDR] | k->mem[ID_ADDR + 1] << 8 | k->mem[ID_ADDR + 2] << 16 | (unsigned int)k->mem[ID_ADDR + 3] << 24);
    for (int i = 0; i < end; i++) {
        unsigned char c = k->mem[i];
        if (c > ' ' && c < 0x7f && c != '%') fputc(c, f); else fprintf(f, "%%%02X", c);
    }
    fputc('\n', f);
    return fclose(f) == 0;
}

static unsigned char checksum(const unsigned char *buffer)   /* the XOR of bytes 0 to 22 */
{
    unsigned char crc = 0;
    for (int i = 0; i < 23; i++) crc ^= buffer[i];
    return crc;
}

/* Carries out one command on the key; returns the chip error code, 0 when it succeeded. */
static int run_command(device *dev, key *k, int cmd, const unsigned char *data, unsigned char *answer)
{
    int address = data[0] | data[1] << 8, length = data[2];
    switch (cmd) {
    case CMD_LOGON:
        dev->level = LEVEL_ANONYMOUS;
        for (int i = 0; i < 4; i++)
            if ((data[2 * i] | data[2 * i + 1] << 8) != (int)(k->pin[i] & 0xffff)) return ERRORINFOUPW;
        dev->level = LEVEL_USER;
        return 0;
    case CMD_LOGOFF:
        dev->level = LEVEL_ANONYMOUS;
        return 0;
    case CMD_READ:
    case CMD_WRITE:
        if (length > MAX_STORAGE || address + length > MEM_SIZE) return ERRORCMDPROC;
        if (dev->level != LEVEL_USER && (cmd == CMD_WRITE || address < ID_ADDR)) return ERRORINFORIGHT;
        if (cmd == CMD_READ) {
            memcpy(answer, k->mem + address, length);
            return 0;
        }
        memcpy(k->mem + address, data + 3, length);
        return save_key(dev->path, k) ? 0 : ERRORCMDPROC;
    default:
        return ERRORCMDPROC;
    }
}

int HidD_SetFeature(device *dev, const unsigned char *report, int length)
{
    const unsigned char *frame = report + 1;            /* behind the report ID */
    unsigned char channel = frame[1], data[40];
    unsigned char *response = dev->response;
    key k;

    if (dev == (void *)-1 || length != FRAME_LEN + 1) return 0;
    dev->pending = 0;
    if (!load_key(dev->path, &k)) return 0;
    memset(response, 0, RESPONSE_LEN);
    for (int i = 0; i < 40; i++) data[i] = frame[2 + i] ^ (i < MASKED_LEN ? channel : 0);
    response[0] = channel;
    response[2] = checksum(frame) != frame[FRAME_LEN - 1]
                      ? ERRORINFOBCC : run_command(dev, &k, frame[0] ^ channel, data, response + 3);
    memcpy(response + 43, frame + 42, 2);               /* the random, echoed */
    response[RESPONSE_LEN - 1] = checksum(response);
    dev->pending = 1;
    return 1;
}

int HidD_GetFeature(device *dev, unsigned char *report, int length)
{
    if (dev == (void *)-1 || !dev->pending || length != RESPONSE_LEN + 1) return 0;
    report[0] = 0;
    memcpy(report + 1, dev->response, RESPONSE_LEN);
    dev->pending = 0;
    return 1;
}
