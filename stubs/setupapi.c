/* Stand-in for Windows' device manager (SetupAPI), built into bin/libsetupapi.so and bin/libSetupapi.so,
 * the names under which Mono looks for "setupapi.dll" and "Setupapi.dll". Its devices are the lines of
 * the text file named by the setting SETUPAPI_DEVICES, "<instance id> enabled" or "<instance id> disabled"
 * (no file: no devices). DIF_PROPERTYCHANGE with DICS_ENABLE or DICS_DISABLE changes a device's state
 * and writes the file back. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_DEVICES 256
#define MAX_ID 260
#define DIF_PROPERTYCHANGE 0x12
#define DICS_ENABLE 1
#define DICS_DISABLE 2
/* One device list at a time; its handle is small, as callers read it as an int. */
#define DEVICE_LIST ((void *)1)

typedef struct { int cbSize; unsigned char ClassGuid[16]; unsigned int DevInst; void *Reserved; } SP_DEVINFO_DATA;
typedef struct { int cbSize; unsigned int InstallFunction; } SP_CLASSINSTALL_HEADER;
typedef struct { SP_CLASSINSTALL_HEADER ClassInstallHeader; unsigned int StateChange, Scope, HwProfile; } SP_PROPCHANGE_PARAMS;

static char ids[MAX_DEVICES][MAX_ID];
static int enabled[MAX_DEVICES];
static unsigned int pending[MAX_DEVICES];
static int count = -1;

static int is_device(void *set, SP_DEVINFO_DATA *data)
{
    return set == DEVICE_LIST && data && data->DevInst < (unsigned int)count;
}

void *SetupDiGetClassDevs(void *classGuid, void *enumerator, void *hwndParent, unsigned int flags)
{
    const char *path = getenv("SETUPAPI_DEVICES");
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[MAX_ID + 16];
    count = 0;
    while (file && count < MAX_DEVICES && fgets(line, sizeof line, file)) {
        line[strcspn(line, "\r\n")] = 0;
        char *state = strrchr(line, ' ');
        if (!state)
            continue;
        *state++ = 0;
        snprintf(ids[count], MAX_ID, "%s", line);
        enabled[count] = strcmp(state, "enabled") == 0;
        pending[count++] = 0;
    }
    if (file)
        fclose(file);
    return DEVICE_LIST;
}

int SetupDiEnumDeviceInfo(void *set, int index, SP_DEVINFO_DATA *data)
{
    if (set != DEVICE_LIST || index < 0 || index >= count || data->cbSize != sizeof(SP_DEVINFO_DATA))
        return 0;
    data->DevInst = index;
    return 1;
}

int SetupDiGetDeviceInstanceId(void *set, SP_DEVINFO_DATA *data, char *buffer, int size, int *required)
{
    if (!is_device(set, data))
        return 0;
    int length = strlen(ids[data->DevInst]) + 1;
    if (required)
        *required = length;
    if (length > size)
        return 0;
    memcpy(buffer, ids[data->DevInst], length);
    return 1;
}

int SetupDiSetClassInstallParams(void *set, SP_DEVINFO_DATA *data, SP_PROPCHANGE_PARAMS *params, int size)
{
    if (!is_device(set, data) || size != sizeof(SP_PROPCHANGE_PARAMS)
        || params->ClassInstallHeader.cbSize != sizeof(SP_CLASSINSTALL_HEADER))
        return 0;
    pending[data->DevInst] = params->ClassInstallHeader.InstallFunction == DIF_PROPERTYCHANGE ? params->StateChange : 0;
    return 1;
}

int SetupDiCallClassInstaller(unsigned int function, void *set, SP_DEVINFO_DATA *data)
{
    const char *path = getenv("SETUPAPI_DEVICES");
    FILE *file;
    if (!is_device(set, data) || function != DIF_PROPERTYCHANGE)
        return 0;
    if (pending[data->DevInst] != DICS_ENABLE && pending[data->DevInst] != DICS_DISABLE)
        return 0;
    enabled[data->DevInst] = pending[data->DevInst] == DICS_ENABLE;
    if (!path || !(file = fopen(path, "w")))
        return 0;
    for (int i = 0; i < count; i++)
        fprintf(file, "%s %s\n", ids[i], enabled[i] ? "enabled" : "disabled");
    fclose(file);
    return 1;
}

int SetupDiDestroyDeviceInfoList(void *set)
{
    if (set != DEVICE_LIST)
        return 0;
    count = -1;
    return 1;
}

/* The driver's INF sections (DefaultUninstall) have nothing to install or remove here. */
void InstallHinfSection(void *hwnd, void *moduleHandle, const void *cmdLineBuffer, int nCmdShow)
{
}
