/* Shared state of the Windows-host stand-ins (setupapi, newdev, cfgmgr32, DIFxAPI): the device
 * tree and the driver store, two text files in the folder named by WINSTUB_DIR (else the
 * current folder).
 * devices.txt:     instance ID <tab> hardware IDs <tab> compatible IDs <tab> INF of its driver
 *                  (ID lists joined by ';'), one device entry a line.
 * driverstore.txt: one INF path a line.
 * Win32 errors are reported through errno, which Mono reads for SetLastError imports. */
#include <stdint.h>
#include <stddef.h>
#include <errno.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_DATA 13
#define ERROR_INVALID_PARAMETER 0x57
#define ERROR_INSUFFICIENT_BUFFER 0x7A
#define ERROR_ALREADY_EXISTS 0xB7
#define ERROR_NO_MORE_ITEMS 0x103
#define ERROR_MOD_NOT_FOUND 0x7E
#define ERROR_NO_SUCH_DEVINST ((int)0xE000020B)
#define ERROR_DI_DO_DEFAULT ((int)0xE000020E)
#define ERROR_DRIVER_PACKAGE_NOT_IN_STORE ((int)0xE0000302)

typedef struct { char id[256], hw[1024], compat[1024], inf[1024]; } device;
typedef struct { int n; device *d; } devlist;

/* Reads devices.txt into l; returns 0 when it can't be read (l is then empty). */
int load_devices(devlist *l);
void save_devices(const devlist *l);
device *add_device(devlist *l);
/* Whether the ';'-joined list ids holds id, case ignored. */
int has_id(const char *ids, const char *id);
/* Whether driverstore.txt holds inf; store_set takes it out, then adds it again when add. */
int store_has(const char *inf);
void store_set(const char *inf, int add);
/* UTF-16 Windows path or string to UTF-8, with '\' turned into '/' when path is set. */
void from_utf16(const uint16_t *w, char *out, size_t size, int path);
/* UTF-8 to UTF-16, ';' turned into 0 when multi is set; returns the count of units written. */
size_t to_utf16(const char *s, uint16_t *out, size_t n, int multi);
