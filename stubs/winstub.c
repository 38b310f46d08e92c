/* Shared state of the Windows-host stand-ins: see winstub.h. */
#include "winstub.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static const char *state(const char *name)
{
	static char buf[4096];
	const char *dir = getenv("WINSTUB_DIR");
	snprintf(buf, sizeof buf, "%s/%s", dir && *dir ? dir : ".", name);
	return buf;
}

int load_devices(devlist *l)
{
	char line[4096];
	FILE *f = fopen(state("devices.txt"), "r");
	l->n = 0;
	l->d = NULL;
	if (!f)
		return 0;
	while (fgets(line, sizeof line, f)) {
		char *field[4] = { line, "", "", "" };
		line[strcspn(line, "\r\n")] = 0;
		if (!*line)
			continue;
		for (int i = 1; i < 4; i++) {
			char *tab = strchr(field[i - 1], '\t');
			if (!tab)
				break;
			*tab = 0;
			field[i] = tab + 1;
		}
		device *d = add_device(l);
		snprintf(d->id, sizeof d->id, "%s", field[0]);
		snprintf(d->hw, sizeof d->hw, "%s", field[1]);
		snprintf(d->compat, sizeof d->compat, "%s", field[2]);
		snprintf(d->inf, sizeof d->inf, "%s", field[3]);
	}
	fclose(f);
	return 1;
}

void save_devices(const devlist *l)
{
	FILE *f = fopen(state("devices.txt"), "w");
	if (!f)
		return;
	for (int i = 0; i < l->n; i++)
		fprintf(f, "%s\t%s\t%s\t%s\n", l->d[i].id, l->d[i].hw, l->d[i].compat, l->d[i].inf);
	fclose(f);
}

device *add_device(devlist *l)
{
	l->d = realloc(l->d, (l->n + 1) * sizeof(device));
	memset(&l->d[l->n], 0, sizeof(device));
	return &l->d[l->n++];
}

int has_id(const char *ids, const char *id)
{
	size_t n = strlen(id);
	for (const char *p = ids; *p; p += strcspn(p, ";"), p += *p == ';')
		if (strncasecmp(p, id, n) == 0 && (p[n] == ';' || p[n] == 0))
			return 1;
	return 0;
}

int store_has(const char *inf)
{
	char line[4096];
	int found = 0;
	FILE *f = fopen(state("driverstore.txt"), "r");
	while (f && !found && fgets(line, sizeof line, f)) {
		line[strcspn(line, "\r\n")] = 0;
		found = strcasecmp(line, inf) == 0;
	}
	if (f)
		fclose(f);
	return found;
}

void store_set(const char *inf, int add)
{
	char line[4096], *kept = calloc(1, 1);
	size_t len = 0;
	FILE *f = fopen(state("driverstore.txt"), "r");
	while (f && fgets(line, sizeof line, f)) {
		line[strcspn(line, "\r\n")] = 0;
		if (*line && strcasecmp(line, inf) != 0) {
			kept = realloc(kept, len + strlen(line) + 2);
			len += sprintf(kept + len, "%s\n", line);
		}
	}
	if (f)
		fclose(f);
	if ((f = fopen(state("driverstore.txt"), "w"))) {
		fprintf(f, add ? "%s%s\n" : "%s", kept, inf);
		fclose(f);
	}
	free(kept);
}

void from_utf16(const uint16_t *w, char *out, size_t size, int path)
{
	size_t o = 0;
	for (; w && *w && o + 4 < size; w++) {
		unsigned c = *w == '\\' && path ? '/' : *w;
		if (c < 0x80) {
			out[o++] = (char)c;
		} else if (c < 0x800) {
			out[o++] = (char)(0xC0 | c >> 6);
			out[o++] = (char)(0x80 | (c & 0x3F));
		} else {
			out[o++] = (char)(0xE0 | c >> 12);
			out[o++] = (char)(0x80 | (c >> 6 & 0x3F));
			out[o++] = (char)(0x80 | (c & 0x3F));
		}
	}
	out[o] = 0;
}

size_t to_utf16(const char *s, uint16_t *out, size_t n, int multi)
{
	size_t o = 0;
	const unsigned char *p = (const unsigned char *)s;
	while (*p && o + 2 < n) {
		unsigned c = *p++;
		if (c >= 0xE0 && p[0] && p[1]) {
			c = (c & 0x0F) << 12 | (p[0] & 0x3F) << 6 | (p[1] & 0x3F);
			p += 2;
		} else if (c >= 0xC0 && p[0]) {
			c = (c & 0x1F) << 6 | (*p++ & 0x3F);
		}
		out[o++] = (uint16_t)(c == ';' && multi ? 0 : c);
	}
	out[o++] = 0;
	if (multi)
		out[o++] = 0;
	return o;
}
