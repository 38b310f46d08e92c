/* Stand-in for the Windows kernel32.dll: LoadLibrary, GetProcAddress and GetConsoleWindow.
 * LoadLibrary takes a Windows path; where that file does not exist, it loads the module of
 * that file name beside this stand-in (under Mono the program's own folder is the runtime's). */
#define _GNU_SOURCE
#include "winstub.h"
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

void *LoadLibraryW(const uint16_t *name)
{
	char path[4096], beside[4096] = "";
	Dl_info self;
	void *module;
	from_utf16(name, path, sizeof path, 1);
	if (access(path, F_OK) == 0) {
		realpath(path, beside);
	} else if (dladdr((void *)LoadLibraryW, &self)) {
		const char *base = strrchr(path, '/'), *slash = strrchr(self.dli_fname, '/');
		snprintf(beside, sizeof beside, "%.*s/%s", slash ? (int)(slash - self.dli_fname) : 1,
			slash ? self.dli_fname : ".", base ? base + 1 : path);
	}
	module = dlopen(beside, RTLD_NOW);
	if (!module)
		errno = ERROR_MOD_NOT_FOUND;
	return module;
}

void *GetProcAddress(void *module, const char *procName)
{
	return dlsym(module, procName);
}

/* A handle while the process has a terminal, else 0. */
void *GetConsoleWindow(void)
{
	return isatty(0) || isatty(1) || isatty(2) ? (void *)1 : NULL;
}
