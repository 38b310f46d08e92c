/* Stand-in for the Windows newdev.dll: UpdateDriverForPlugAndPlayDevices over the device tree
 * in devices.txt (winstub.h). */
#include "winstub.h"
#include <stdio.h>
#include <stdlib.h>

/* Makes the INF the driver of each entry with that hardware ID; no reboot is needed. */
int UpdateDriverForPlugAndPlayDevicesW(void *hwnd, const uint16_t *hardwareId, const uint16_t *infPath,
	uint32_t flags, int *reboot)
{
	char hwid[256], inf[4096];
	devlist l;
	int matched = 0;
	from_utf16(hardwareId, hwid, sizeof hwid, 0);
	from_utf16(infPath, inf, sizeof inf, 1);
	load_devices(&l);
	for (int i = 0; i < l.n; i++) {
		if (has_id(l.d[i].hw, hwid)) {
			snprintf(l.d[i].inf, sizeof l.d[i].inf, "%s", inf);
			matched++;
		}
	}
	if (matched)
		save_devices(&l);
	else
		errno = ERROR_NO_SUCH_DEVINST;
	free(l.d);
	if (reboot)
		*reboot = 0;
	return matched != 0;
}
