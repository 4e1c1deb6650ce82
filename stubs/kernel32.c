/*
 * Stand-in for kernel32 under Mono on Linux: the two functions that Updater imports.
 * GetDiskFreeSpaceEx answers from statvfs; WritePrivateProfileString edits an ini file as
 * Windows does. The imports are CharSet.Unicode, so every string arrives as UTF-16.
 * Built as libkernel32.so beside Launcher.exe on hosts other than Windows (src/Launcher.csproj).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/statvfs.h>

/* A new UTF-8 copy of a UTF-16 string; the caller frees it. */
static char *utf8(const uint16_t *s)
{
	size_t n = 0;
	while (s[n]) n++;
	char *out = malloc(n * 3 + 1), *p = out;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80) {
			*p++ = c;
		} else if (c < 0x800) {
			*p++ = 0xC0 | c >> 6;
			*p++ = 0x80 | (c & 0x3F);
		} else if (c < 0x10000) {
			*p++ = 0xE0 | c >> 12;
			*p++ = 0x80 | (c >> 6 & 0x3F);
			*p++ = 0x80 | (c & 0x3F);
		} else {
			*p++ = 0xF0 | c >> 18;
			*p++ = 0x80 | (c >> 12 & 0x3F);
			*p++ = 0x80 | (c >> 6 & 0x3F);
			*p++ = 0x80 | (c & 0x3F);
		}
	}
	*p = 0;
	return out;
}

int GetDiskFreeSpaceEx(const uint16_t *dir, uint64_t *free_for_user, uint64_t *total, uint64_t *free_bytes)
{
	char *path = utf8(dir);
	struct statvfs st;
	int ok = statvfs(path, &st) == 0;
	free(path);
	if (!ok) return 0;
	*free_for_user = (uint64_t)st.f_bavail * st.f_frsize;
	*total = (uint64_t)st.f_blocks * st.f_frsize;
	*free_bytes = (uint64_t)st.f_bfree * st.f_frsize;
	return 1;
}

/* The whole file, or an empty text when it can't be read. */
static char *read_all(const char *path, size_t *size)
{
	char *text = malloc(1);
	*size = 0;
	FILE *f = fopen(path, "rb");
	if (!f) return text;
	char buf[65536];
	size_t n;
	while ((n = fread(buf, 1, sizeof buf, f)) > 0) {
		text = realloc(text, *size + n + 1);
		memcpy(text + *size, buf, n);
		*size += n;
	}
	fclose(f);
	return text;
}

/* Does a line (after its indent) hold name between '[' and ']', or name before '='? */
static int names(const char *line, const char *end, const char *name, char close)
{
	size_t n = strlen(name);
	if ((size_t)(end - line) < n || strncasecmp(line, name, n) != 0) return 0;
	line += n;
	while (close == '=' && line < end && (*line == ' ' || *line == '\t')) line++;
	return line < end && *line == close;
}

/*
 * The key's value is replaced in the first section of that name; else the key is added after
 * the section's last non-blank line; else the section is appended with the key. Section and key
 * match without regard to case.
 */
int WritePrivateProfileString(const uint16_t *wsection, const uint16_t *wkey, const uint16_t *wvalue, const uint16_t *wfile)
{
	char *section = utf8(wsection), *key = utf8(wkey), *value = utf8(wvalue), *file = utf8(wfile);
	size_t size, pos = 0, cut = 0, resume = 0;
	char *text = read_all(file, &size);
	int in_section = 0, seen = 0, found = 0;

	while (pos < size && !found) {
		size_t end = pos;
		while (end < size && text[end] != '\n') end++;
		size_t next = end < size ? end + 1 : end;
		size_t stop = end > pos && text[end - 1] == '\r' ? end - 1 : end;
		const char *s = text + pos;
		/* A UTF-8 byte order mark, which Mono's Encoding.Default writes, is no part of the first line. */
		if (pos == 0 && size >= 3 && memcmp(s, "\xEF\xBB\xBF", 3) == 0) s += 3;
		while (s < text + stop && (*s == ' ' || *s == '\t')) s++;
		if (s < text + stop && *s == '[') {
			if (in_section) break;
			in_section = names(s + 1, text + stop, section, ']');
			if (in_section) {
				seen = 1;
				cut = resume = next;
			}
		} else if (in_section && s < text + stop) {
			cut = resume = next;
			if (names(s, text + stop, key, '=')) {
				/* The line's own ending stays. */
				cut = pos;
				resume = stop;
				found = 1;
			}
		}
		pos = next;
	}
	if (!seen) cut = resume = size;

	FILE *f = fopen(file, "wb");
	int ok = f != NULL;
	if (ok) {
		fwrite(text, 1, cut, f);
		/* A last line without its line break gets one before anything is added after it. */
		if (!found && cut == size && size > 0 && text[size - 1] != '\n') fputs("\r\n", f);
		if (!seen) fprintf(f, "[%s]\r\n", section);
		fprintf(f, found ? "%s=%s" : "%s=%s\r\n", key, value);
		fwrite(text + resume, 1, size - resume, f);
		ok = fclose(f) == 0;
	}
	free(text);
	free(section);
	free(key);
	free(value);
	free(file);
	return ok;
}
