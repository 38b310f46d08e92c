/* Stand-in for the Windows cfgmgr32.dll: the root device node is there while the device tree
 * (devices.txt, winstub.h) can be read. */
#include "winstub.h"
#include <stdlib.h>

#define CR_SUCCESS 0
#define CR_INVALID_DEVNODE 5
#define CR_NO_SUCH_DEVNODE 0x0D

static int root_found(void)
{
	devlist l;
	int found = load_devices(&l);
	free(l.d);
	return found;
}

int CM_Locate_DevNodeW(uint32_t *devInst, const uint16_t *deviceId, uint32_t flags)
{
	if (!root_found())
		return CR_NO_SUCH_DEVNODE;
	*devInst = 1;
	return CR_SUCCESS;
}

/* Reads the device tree again. */
int CM_Reenumerate_DevNode(uint32_t devInst, uint32_t flags)
{
	return devInst == 1 && root_found() ? CR_SUCCESS : CR_INVALID_DEVNODE;
}
