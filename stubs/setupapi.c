/* Stand-in for the Windows setupapi.dll: the device-installation calls that src/ makes, over
 * the device tree in devices.txt (winstub.h). A device information set holds a copy of the
 * entries; DevInst in SP_DEVINFO_DATA is the index of an entry in it. */
#include "winstub.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

#define SPDRP_HARDWAREID 1
#define SPDRP_COMPATIBLEIDS 2
#define DICD_GENERATE_ID 1
#define DIF_REGISTERDEVICE 0x19

typedef struct { uint32_t cbSize; uint8_t ClassGuid[16]; uint32_t DevInst; void *Reserved; } SP_DEVINFO_DATA;

devlist *SetupDiGetClassDevsW(void *guid, const uint16_t *enumerator, void *hwnd, uint32_t flags)
{
	devlist *set = calloc(1, sizeof *set);
	load_devices(set);
	return set;
}

devlist *SetupDiCreateDeviceInfoList(void *guid, void *hwnd)
{
	return calloc(1, sizeof(devlist));
}

int SetupDiDestroyDeviceInfoList(devlist *set)
{
	free(set->d);
	free(set);
	return 1;
}

int SetupDiEnumDeviceInfo(devlist *set, uint32_t index, SP_DEVINFO_DATA *data)
{
	if (index >= (uint32_t)set->n) {
		errno = ERROR_NO_MORE_ITEMS;
		return 0;
	}
	data->DevInst = index;
	return 1;
}

int SetupDiGetDeviceRegistryPropertyW(devlist *set, SP_DEVINFO_DATA *data, uint32_t property,
	uint32_t *type, uint8_t *buffer, uint32_t size, uint32_t *required)
{
	device *d = &set->d[data->DevInst];
	const char *ids = property == SPDRP_HARDWAREID ? d->hw : property == SPDRP_COMPATIBLEIDS ? d->compat : "";
	uint16_t multi[1100];
	uint32_t bytes = (uint32_t)to_utf16(ids, multi, 1100, 1) * 2;
	if (!*ids) {
		errno = ERROR_INVALID_DATA;
		return 0;
	}
	if (type)
		*type = 7; /* REG_MULTI_SZ */
	if (required)
		*required = bytes;
	if (bytes > size) {
		errno = ERROR_INSUFFICIENT_BUFFER;
		return 0;
	}
	memcpy(buffer, multi, bytes);
	return 1;
}

int SetupDiSetDeviceRegistryPropertyW(devlist *set, SP_DEVINFO_DATA *data, uint32_t property,
	const uint16_t *buffer, uint32_t size)
{
	device *d = &set->d[data->DevInst];
	char *ids = property == SPDRP_HARDWAREID ? d->hw : property == SPDRP_COMPATIBLEIDS ? d->compat : NULL;
	if (!ids) {
		errno = ERROR_INVALID_PARAMETER;
		return 0;
	}
	*ids = 0;
	for (const uint16_t *p = buffer; *p && (size_t)((const uint8_t *)p - (const uint8_t *)buffer) < size; ) {
		char one[256];
		from_utf16(p, one, sizeof one, 0);
		if (*ids)
			strcat(ids, ";");
		strncat(ids, one, sizeof d->hw - strlen(ids) - 2);
		while (*p++)
			;
	}
	return 1;
}

int SetupDiRemoveDevice(devlist *set, SP_DEVINFO_DATA *data)
{
	devlist now;
	int found = 0;
	load_devices(&now);
	for (int i = 0; i < now.n && !found; i++) {
		if (strcasecmp(now.d[i].id, set->d[data->DevInst].id) == 0) {
			memmove(&now.d[i], &now.d[i + 1], (now.n - i - 1) * sizeof(device));
			now.n--;
			found = 1;
		}
	}
	if (found)
		save_devices(&now);
	else
		errno = ERROR_NO_SUCH_DEVINST;
	free(now.d);
	return found;
}

/* No removal here asks for a reboot: Flags, after cbSize, stays 0. */
int SetupDiGetDeviceInstallParamsW(devlist *set, SP_DEVINFO_DATA *data, uint32_t *params)
{
	params[1] = 0;
	return 1;
}

/* Reads Class and ClassGUID from the [Version] section of the INF. */
int SetupDiGetINFClassW(const uint16_t *infName, uint8_t *guid, uint16_t *className,
	uint32_t size, uint32_t *required)
{
	char path[4096], line[1024], cls[256] = "";
	int version = 0;
	unsigned d1, d2, d3, b[8];
	from_utf16(infName, path, sizeof path, 1);
	FILE *f = fopen(path, "r");
	if (!f) {
		errno = ERROR_FILE_NOT_FOUND;
		return 0;
	}
	memset(guid, 0, 16);
	while (fgets(line, sizeof line, f)) {
		char *key = line + strspn(line, " \t"), *value = strchr(key, '=');
		if (*key == '[')
			version = strncasecmp(key, "[Version]", 9) == 0;
		if (!version || !value)
			continue;
		value += strspn(value + 1, " \t\"") + 1;
		value[strcspn(value, " \t\"\r\n;")] = 0;
		if (strncasecmp(key, "ClassGUID", 9) == 0
			&& sscanf(value, "{%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x}", &d1, &d2, &d3,
				&b[0], &b[1], &b[2], &b[3], &b[4], &b[5], &b[6], &b[7]) == 11) {
			memcpy(guid, &d1, 4);
			guid[4] = (uint8_t)d2; guid[5] = (uint8_t)(d2 >> 8);
			guid[6] = (uint8_t)d3; guid[7] = (uint8_t)(d3 >> 8);
			for (int i = 0; i < 8; i++)
				guid[8 + i] = (uint8_t)b[i];
		} else if (strncasecmp(key, "Class", 5) == 0 && (key[5] == '=' || key[5] == ' ' || key[5] == '\t')) {
			snprintf(cls, sizeof cls, "%s", value);
		}
	}
	fclose(f);
	if (required)
		*required = (uint32_t)strlen(cls) + 1;
	if (strlen(cls) + 1 > size) {
		errno = ERROR_INSUFFICIENT_BUFFER;
		return 0;
	}
	to_utf16(cls, className, size, 0);
	return 1;
}

/* With DICD_GENERATE_ID the entry is named ROOT\<CLASS>\<next free 4-digit number>. */
int SetupDiCreateDeviceInfoW(devlist *set, const uint16_t *name, void *guid, const uint16_t *desc,
	void *hwnd, uint32_t flags, SP_DEVINFO_DATA *data)
{
	char cls[200], id[256];
	devlist now;
	from_utf16(name, cls, sizeof cls, 0);
	snprintf(id, sizeof id, "%s", cls);
	if (flags & DICD_GENERATE_ID) {
		load_devices(&now);
		for (char *c = cls; *c; c++)
			*c = (char)toupper((unsigned char)*c);
		for (int n = 0, used = 1; used && n < 10000; n++) {
			snprintf(id, sizeof id, "ROOT\\%s\\%04d", cls, n);
			used = 0;
			for (int i = 0; i < now.n; i++)
				used |= strcasecmp(now.d[i].id, id) == 0;
		}
		free(now.d);
	}
	snprintf(add_device(set)->id, sizeof id, "%s", id);
	data->DevInst = (uint32_t)set->n - 1;
	return 1;
}

/* DIF_REGISTERDEVICE writes the entry, with the IDs set before, to the device tree. */
int SetupDiCallClassInstaller(uint32_t function, devlist *set, SP_DEVINFO_DATA *data)
{
	devlist now;
	if (function != DIF_REGISTERDEVICE) {
		errno = ERROR_DI_DO_DEFAULT;
		return 0;
	}
	load_devices(&now);
	*add_device(&now) = set->d[data->DevInst];
	save_devices(&now);
	free(now.d);
	return 1;
}
