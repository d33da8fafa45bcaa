/*
 * Stand-in, not part of the program: Windows' hid.dll, setupapi.dll, kernel32.dll and user32.dll
 * calls that the program declares, and the USB HID flash device behind them, so the program runs
 * under Mono on Linux. Built into one shared library; libhid.so, libsetupapi.so and libuser32.so
 * link to it, and it is preloaded for kernel32.dll (Mono's config maps that one into the process).
 */
#include <stdint.h>
#include <string.h>

typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;

static const GUID HidGuid = { 0x4D1E55B2, 0xF16F, 0x11CF, { 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };

/* The HID interfaces: another device without feature reports, then the flash device */
typedef struct { const char *path; uint16_t vid, pid, featureLength; } DEVICE;
static const DEVICE Devices[2] = {
	{ "\\\\?\\hid#vid_1234&pid_0001#1", 0x1234, 0x0001, 0 },
	{ "\\\\?\\hid#vid_1234&pid_5678#1", 0x1234, 0x5678, 9 },
};
#define HANDLE_BASE 100
#define FLASH_DEVICE 1

/* The flash device: 256 blocks of 256 bytes, a temp buffer and its write pointer */
static uint8_t Flash[256 * 256], TempBuf[256], WritePointer, Reply[8];
static int Open[2];

__attribute__((constructor)) static void EraseFlash(void)
{
	memset(Flash, 0xFF, sizeof Flash);
}

/* Device index of an open handle, or -1 */
static int DeviceOf(int handle)
{
	return handle >= HANDLE_BASE && handle < HANDLE_BASE + 2 && Open[handle - HANDLE_BASE] ? handle - HANDLE_BASE : -1;
}

/* The device's answer to one 8-byte message */
static void Execute(const uint8_t *m)
{
	int i;
	memset(Reply, 0, sizeof Reply);
	Reply[0] = m[0] & 0x7F;
	switch (m[0])
	{
	case 0x81:
		Reply[1] = 0x10; Reply[2] = 0x20; Reply[3] = 102; Reply[4] = 3;
		break;
	case 0x82:
		if (m[5] == 2)
			memcpy(TempBuf, Flash + m[3] * 256, 256);
		else if (m[5] == 1)
			memcpy(Flash + m[3] * 256, TempBuf, 256);
		Reply[1] = 256 / 8;
		break;
	case 0x83:
		WritePointer = m[1];
		Reply[1] = WritePointer;
		break;
	case 0x84:
		for (i = 0; i < m[1] && i < 6; i++)
			TempBuf[WritePointer++] = m[2 + i];
		Reply[1] = WritePointer;
		break;
	case 0x85:
		for (i = 0; i < m[1] && i < 7; i++)
			Reply[1 + i] = TempBuf[(uint8_t)(m[2] + i)];
		break;
	default:
		Reply[1] = 0x06;
	}
}

/* hid.dll */
void HidD_GetHidGuid(GUID *guid) { *guid = HidGuid; }

typedef struct { uint32_t Size; uint16_t VendorID, ProductID, VersionNumber; } HIDD_ATTRIBUTES;

int HidD_GetAttributes(int handle, HIDD_ATTRIBUTES *attributes)
{
	int d = DeviceOf(handle);
	if (d < 0) return 0;
	attributes->VendorID = Devices[d].vid;
	attributes->ProductID = Devices[d].pid;
	return 1;
}

int HidD_GetPreparsedData(int handle, const void **data)
{
	int d = DeviceOf(handle);
	if (d < 0) return 0;
	*data = &Devices[d];
	return 1;
}

/* HIDP_CAPS: FeatureReportByteLength is its fifth 16-bit member, of 32 */
int HidP_GetCaps(const DEVICE *data, uint16_t *caps)
{
	memset(caps, 0, 64);
	caps[4] = data->featureLength;
	return 0x00110000;
}

int HidD_FreePreparsedData(const void *data) { return 1; }

int HidD_FlushQueue(int handle) { return DeviceOf(handle) >= 0; }

int HidD_SetFeature(int handle, const uint8_t *report, int length)
{
	if (DeviceOf(handle) != FLASH_DEVICE || length != 9) return 0;
	Execute(report + 1);
	return 1;
}

int HidD_GetFeature(int handle, uint8_t *report, int length)
{
	if (DeviceOf(handle) != FLASH_DEVICE || length != 9) return 0;
	report[0] = 0;
	memcpy(report + 1, Reply, 8);
	return 1;
}

/* setupapi.dll: the device information set is the list above */
typedef struct { uint32_t cbSize; GUID InterfaceClassGuid; uint32_t Flags; uintptr_t Reserved; } SP_DEVICE_INTERFACE_DATA;

void *SetupDiGetClassDevs(const GUID *guid, const char *enumerator, void *parent, int flags) { return (void *)Devices; }

int SetupDiEnumDeviceInterfaces(void *set, void *info, const GUID *guid, int index, SP_DEVICE_INTERFACE_DATA *data)
{
	if (memcmp(guid, &HidGuid, sizeof(GUID)) || index < 0 || index >= 2) return 0;
	data->InterfaceClassGuid = *guid;
	data->Reserved = index;
	return 1;
}

int SetupDiGetDeviceInterfaceDetail(void *set, SP_DEVICE_INTERFACE_DATA *data, char *detail, int size, int *required, void *info)
{
	const char *path = Devices[data->Reserved].path;
	int needed = 4 + strlen(path) + 1;
	*required = needed;
	if (!detail || size < needed) return 0;
	strcpy(detail + 4, path);
	return 1;
}

int SetupDiDestroyDeviceInfoList(void *set) { return 1; }

/* kernel32.dll */
int CreateFile(const char *name, unsigned access, int share, void *security, int disposition, int flags, int templateFile)
{
	int d;
	for (d = 0; d < 2; d++)
		if (name && !strcmp(name, Devices[d].path))
		{
			Open[d] = 1;
			return HANDLE_BASE + d;
		}
	return -1;
}

int CloseHandle(int handle)
{
	int d = DeviceOf(handle);
	if (d >= 0) Open[d] = 0;
	return d >= 0;
}

/* user32.dll: a handle only for a device-interface filter of the HID class */
typedef struct { uint32_t dbcc_size, dbcc_devicetype, dbcc_reserved; GUID dbcc_classguid; } DEV_BROADCAST_DEVICEINTERFACE;

void *RegisterDeviceNotification(void *recipient, const DEV_BROADCAST_DEVICEINTERFACE *filter, int flags)
{
	if (filter->dbcc_devicetype != 5 || memcmp(&filter->dbcc_classguid, &HidGuid, sizeof(GUID))) return 0;
	return (void *)&HidGuid;
}
