/* Stand-in for the Windows DIFxAPI.dll (served as DIFxAPI64.dll too): driver packages over the
 * driver store and device tree of winstub.h. Each call reports through the log callback. */
#define _GNU_SOURCE
#include "winstub.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define DRIVER_PACKAGE_FORCE 4
#define DRIVER_PACKAGE_ONLY_IF_DEVICE_PRESENT 8
enum { DIFXAPI_SUCCESS, DIFXAPI_INFO, DIFXAPI_WARNING, DIFXAPI_ERROR };

typedef void (*DIFLOGCALLBACK)(int type, uint32_t code, const uint16_t *text, void *context);
static DIFLOGCALLBACK callback;
static void *callbackContext;

void SetDifxLogCallbackW(DIFLOGCALLBACK cb, void *context)
{
	callback = cb;
	callbackContext = context;
}

static uint32_t report(int type, uint32_t code, const char *call, const char *inf)
{
	char text[4200];
	uint16_t wide[4200];
	snprintf(text, sizeof text, "%s %s", call, inf);
	to_utf16(text, wide, 4200, 0);
	if (callback)
		callback(type, code, wide, callbackContext);
	return code;
}

static uint32_t done(uint32_t code, const char *call, const char *inf)
{
	return report(code ? DIFXAPI_ERROR : DIFXAPI_SUCCESS, code, call, inf);
}

uint32_t DriverPackagePreinstallW(const uint16_t *infPath, uint32_t flags)
{
	char inf[4096];
	from_utf16(infPath, inf, sizeof inf, 1);
	report(DIFXAPI_INFO, 0, "Preinstall", inf);
	if (access(inf, R_OK) != 0)
		return done(ERROR_FILE_NOT_FOUND, "Preinstall", inf);
	if (store_has(inf) && !(flags & DRIVER_PACKAGE_FORCE))
		return done(ERROR_ALREADY_EXISTS, "Preinstall", inf);
	store_set(inf, 1);
	return done(0, "Preinstall", inf);
}

/* Makes the INF the driver of every device one of whose hardware IDs is in its text. */
uint32_t DriverPackageInstallW(const uint16_t *infPath, uint32_t flags, void *installerInfo, int *needReboot)
{
	char inf[4096], text[65536], id[256];
	size_t len;
	devlist l;
	int matched = 0;
	FILE *f;
	from_utf16(infPath, inf, sizeof inf, 1);
	*needReboot = 0;
	report(DIFXAPI_INFO, 0, "Install", inf);
	if (!(f = fopen(inf, "r")))
		return done(ERROR_FILE_NOT_FOUND, "Install", inf);
	len = fread(text, 1, sizeof text - 1, f);
	text[len] = 0;
	fclose(f);
	load_devices(&l);
	for (int i = 0; i < l.n; i++) {
		for (const char *p = l.d[i].hw; *p; p += strcspn(p, ";"), p += *p == ';') {
			snprintf(id, sizeof id, "%.*s", (int)strcspn(p, ";"), p);
			if (*id && strcasestr(text, id)) {
				snprintf(l.d[i].inf, sizeof l.d[i].inf, "%s", inf);
				matched++;
				break;
			}
		}
	}
	if (matched || !(flags & DRIVER_PACKAGE_ONLY_IF_DEVICE_PRESENT))
		store_set(inf, 1);
	if (matched)
		save_devices(&l);
	free(l.d);
	return done(matched ? 0 : (uint32_t)ERROR_NO_SUCH_DEVINST, "Install", inf);
}

/* Takes the INF out of the store and off the devices that used it. */
uint32_t DriverPackageUninstallW(const uint16_t *infPath, uint32_t flags, void *installerInfo, int *needReboot)
{
	char inf[4096];
	devlist l;
	from_utf16(infPath, inf, sizeof inf, 1);
	*needReboot = 0;
	report(DIFXAPI_INFO, 0, "Uninstall", inf);
	if (!store_has(inf))
		return done((uint32_t)ERROR_DRIVER_PACKAGE_NOT_IN_STORE, "Uninstall", inf);
	store_set(inf, 0);
	if (load_devices(&l)) {
		for (int i = 0; i < l.n; i++)
			if (strcmp(l.d[i].inf, inf) == 0)
				l.d[i].inf[0] = 0;
		save_devices(&l);
	}
	free(l.d);
	return done(0, "Uninstall", inf);
}
