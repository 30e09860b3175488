/*
 * Stand-in for the Windows desktop (user32.dll and kernel32.dll) on Linux.
 * Mono loads it for WallpaperDownloader's WindowsAPI imports through the dllmap entries of
 * App.config, which apply off Windows only. It answers just the calls that WindowsAPI makes:
 * the desktop wallpaper and colour are kept in a state file (WIN32DESKTOP_STATE, else
 * ~/.win32desktop), so they last like a real desktop's and can be read from outside; the window
 * calls succeed; the volume serial is that of the root file system.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/statvfs.h>

typedef uint16_t WCHAR;

#define SPI_SETDESKWALLPAPER 0x0014
#define SPI_GETDESKWALLPAPER 0x0073
#define COLOR_DESKTOP 1

static char wallpaper[4096];
static int desktop_color = 0x000000;

static const char *state_path(void)
{
	static char path[4096];
	const char *env = getenv("WIN32DESKTOP_STATE");
	if (env && *env)
		return env;
	snprintf(path, sizeof path, "%s/.win32desktop", getenv("HOME") ? getenv("HOME") : ".");
	return path;
}

/* The state file holds two lines: the wallpaper's path and the colour as 0x00BBGGRR. */
static void load_state(void)
{
	FILE *f = fopen(state_path(), "r");
	char line[64];
	wallpaper[0] = 0;
	if (!f)
		return;
	if (fgets(wallpaper, sizeof wallpaper, f))
		wallpaper[strcspn(wallpaper, "\n")] = 0;
	if (fgets(line, sizeof line, f))
		desktop_color = (int)strtol(line, NULL, 16);
	fclose(f);
}

static int save_state(void)
{
	FILE *f = fopen(state_path(), "w");
	if (!f)
		return 0;
	fprintf(f, "%s\n0x%06X\n", wallpaper, desktop_color & 0xFFFFFF);
	return fclose(f) == 0;
}

static void utf16_to_utf8(const WCHAR *src, char *dst, size_t size)
{
	size_t n = 0;
	while (src && *src && n + 4 < size) {
		uint32_t c = *src++;
		if (c >= 0xD800 && c < 0xDC00 && *src >= 0xDC00 && *src < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (*src++ - 0xDC00);
		if (c < 0x80) {
			dst[n++] = (char)c;
		} else if (c < 0x800) {
			dst[n++] = (char)(0xC0 | c >> 6);
			dst[n++] = (char)(0x80 | (c & 0x3F));
		} else if (c < 0x10000) {
			dst[n++] = (char)(0xE0 | c >> 12);
			dst[n++] = (char)(0x80 | (c >> 6 & 0x3F));
			dst[n++] = (char)(0x80 | (c & 0x3F));
		} else {
			dst[n++] = (char)(0xF0 | c >> 18);
			dst[n++] = (char)(0x80 | (c >> 12 & 0x3F));
			dst[n++] = (char)(0x80 | (c >> 6 & 0x3F));
			dst[n++] = (char)(0x80 | (c & 0x3F));
		}
	}
	dst[n] = 0;
}

static void utf8_to_utf16(const char *src, WCHAR *dst, size_t size)
{
	const unsigned char *s = (const unsigned char *)src;
	size_t n = 0;
	while (*s && n + 2 < size) {
		uint32_t c = *s++;
		if (c >= 0xF0) {
			c = (c & 0x07) << 18 | (s[0] & 0x3F) << 12 | (s[1] & 0x3F) << 6 | (s[2] & 0x3F);
			s += 3;
		} else if (c >= 0xE0) {
			c = (c & 0x0F) << 12 | (s[0] & 0x3F) << 6 | (s[1] & 0x3F);
			s += 2;
		} else if (c >= 0xC0) {
			c = (c & 0x1F) << 6 | (s[0] & 0x3F);
			s += 1;
		}
		if (c >= 0x10000) {
			c -= 0x10000;
			dst[n++] = (WCHAR)(0xD800 + (c >> 10));
			dst[n++] = (WCHAR)(0xDC00 + (c & 0x3FF));
		} else {
			dst[n++] = (WCHAR)c;
		}
	}
	dst[n] = 0;
}

int SetForegroundWindow(void *hwnd)
{
	return 1;
}

int ShowWindow(void *hwnd, int cmd)
{
	return 1;
}

int SystemParametersInfoW(unsigned action, unsigned param, void *pv, unsigned winini)
{
	load_state();
	if (action == SPI_SETDESKWALLPAPER) {
		utf16_to_utf8((const WCHAR *)pv, wallpaper, sizeof wallpaper);
		fprintf(stderr, "win32desktop: wallpaper %s\n", wallpaper);
		return save_state();
	}
	if (action == SPI_GETDESKWALLPAPER && pv) {
		utf8_to_utf16(wallpaper, (WCHAR *)pv, param);
		return 1;
	}
	return 0;
}

int GetSysColor(int index)
{
	load_state();
	return index == COLOR_DESKTOP ? desktop_color : 0;
}

int SetSysColors(int count, const int *elements, const int *colors)
{
	int i;
	load_state();
	for (i = 0; i < count; i++) {
		if (elements[i] == COLOR_DESKTOP) {
			desktop_color = colors[i];
			fprintf(stderr, "win32desktop: colour 0x%06X\n", desktop_color & 0xFFFFFF);
		}
	}
	return save_state();
}

int GetVolumeInformationW(const WCHAR *root, WCHAR *name, unsigned name_size, uint32_t *serial,
	uint32_t *max_component, uint32_t *flags, WCHAR *fs_name, unsigned fs_name_size)
{
	struct statvfs st;
	if (statvfs("/", &st) != 0)
		return 0;
	if (serial)
		*serial = (uint32_t)st.f_fsid;
	if (max_component)
		*max_component = (uint32_t)st.f_namemax;
	if (flags)
		*flags = 0;
	if (name && name_size)
		name[0] = 0;
	if (fs_name && fs_name_size)
		fs_name[0] = 0;
	return 1;
}
