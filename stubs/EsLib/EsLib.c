/*
 * Stand-in for the native EsLib (EsLib.dll): settings files read and written as GetPrivateProfileString /
 * WritePrivateProfileString do, the default config file <DefaultConfigPath>/<ApplicationConfigFileName>, and the
 * string pool <BasePath>/stringpool/<language>/<file>.ini (falling back to the default language).
 * Only the functions that 007 PtCsLibApp's Util/EsLib.cs imports. Built as libEsLib.so beside PtCsLibApp.exe.
 * Windows-style paths ("C:\x\..\.\config") are taken with '\' as '/'.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define PATH_MAX_LEN 4096
#define VALUE_MAX_LEN 1024

static char g_application[260], g_company[260], g_basePath[PATH_MAX_LEN], g_stringPoolPath[PATH_MAX_LEN];
static char g_language[10], g_defaultLanguage[10] = "ENG", g_defaultConfigPath[PATH_MAX_LEN], g_userConfigPath[PATH_MAX_LEN];
static char g_configFileName[260];
static char g_loadedString[VALUE_MAX_LEN];

/* Copies a path, taking '\' as '/'. */
static int set_path(char *dst, size_t size, const char *src)
{
	size_t i;
	if (src == NULL || strlen(src) >= size) return 0;
	for (i = 0; src[i]; i++) dst[i] = (src[i] == '\\') ? '/' : src[i];
	dst[i] = '\0';
	return 1;
}

static int set_text(char *dst, size_t size, const char *src)
{
	if (src == NULL || strlen(src) >= size) return 0;
	strcpy(dst, src);
	return 1;
}

/* Trims blanks and the line end in place. */
static char *trim(char *s)
{
	char *end;
	while (isspace((unsigned char)*s)) s++;
	end = s + strlen(s);
	while (end > s && isspace((unsigned char)end[-1])) *--end = '\0';
	return s;
}

/* Reads section/key of an INI file into value (at most VALUE_MAX_LEN). Returns 1 when the key is there. */
static int read_ini(const char *path, const char *section, const char *key, char *value)
{
	char fixed[PATH_MAX_LEN], *line = NULL;
	size_t lineCap = 0;
	int inSection = 0, found = 0;
	FILE *fp;
	if (section == NULL || key == NULL || !set_path(fixed, sizeof fixed, path) || (fp = fopen(fixed, "r")) == NULL) return 0;
	while (!found && getline(&line, &lineCap, fp) != -1) {
		char *s = trim(line), *eq;
		if (s == line && (unsigned char)s[0] == 0xEF) s += 3; /* UTF-8 BOM */
		if (*s == '[') {
			char *close = strchr(s, ']');
			if (close) *close = '\0';
			inSection = strcasecmp(trim(s + 1), section) == 0;
		} else if (inSection && *s != ';' && (eq = strchr(s, '=')) != NULL) {
			char *v;
			size_t n;
			*eq = '\0';
			if (strcasecmp(trim(s), key) != 0) continue;
			v = trim(eq + 1);
			n = strlen(v);
			if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0]) { v[n - 1] = '\0'; v++; }
			snprintf(value, VALUE_MAX_LEN, "%s", v);
			found = 1;
		}
	}
	free(line);
	fclose(fp);
	return found;
}

/* Writes section/key=value: replaces the key's line, else adds it at the end of its section, else adds the section. */
static int write_ini(const char *path, const char *section, const char *key, const char *value)
{
	char fixed[PATH_MAX_LEN], *line = NULL, *copy = NULL;
	char *text = NULL, *tmp;
	size_t len = 0, cap = 0, lineCap = 0, insertAt = (size_t)-1;
	ssize_t got;
	int inSection = 0, done = 0;
	FILE *fp;
	if (section == NULL || key == NULL || !set_path(fixed, sizeof fixed, path)) return 0;
	if (value == NULL) value = "";
	if ((fp = fopen(fixed, "r")) != NULL) {
		/* each line whole, whatever its length, with room for its line end or for the key's new line */
		while ((got = getline(&line, &lineCap, fp)) != -1) {
			char *s, *eq;
			size_t n = (size_t)got, need = n + strlen(key) + strlen(value) + 3;
			if (need > lineCap) {
				if ((tmp = realloc(line, need)) == NULL) break;
				line = tmp;
				lineCap = need;
			}
			if ((tmp = realloc(copy, lineCap)) == NULL) break;
			copy = tmp;
			if (line[n - 1] != '\n') { line[n++] = '\n'; line[n] = '\0'; }
			strcpy(copy, line);
			s = trim(copy);
			if (!done && *s == '[') {
				char *close = strchr(s, ']');
				if (close) *close = '\0';
				if (inSection) done = 1; /* the key was not in its section: it goes at insertAt */
				inSection = strcasecmp(trim(s + 1), section) == 0;
			} else if (!done && inSection && *s != ';' && (eq = strchr(s, '=')) != NULL) {
				*eq = '\0';
				if (strcasecmp(trim(s), key) == 0) {
					snprintf(line, lineCap, "%s=%s\n", key, value);
					n = strlen(line);
					done = 2;
				}
			}
			if (len + n + 1 > cap) {
				cap = (len + n + 1) * 2;
				if ((tmp = realloc(text, cap)) == NULL) break;
				text = tmp;
			}
			memcpy(text + len, line, n + 1);
			len += n;
			if (inSection && *s != '\0' && done == 0) insertAt = len;
		}
		free(line);
		free(copy);
		fclose(fp);
		if (got != -1) { free(text); return 0; } /* out of memory */
	}
	if ((fp = fopen(fixed, "w")) == NULL) { free(text); return 0; }
	if (done == 2) {
		fwrite(text, 1, len, fp);
	} else if (insertAt != (size_t)-1) {
		fwrite(text, 1, insertAt, fp);
		fprintf(fp, "%s=%s\n", key, value);
		fwrite(text + insertAt, 1, len - insertAt, fp);
	} else {
		if (len > 0) fwrite(text, 1, len, fp);
		fprintf(fp, "[%s]\n%s=%s\n", section, key, value);
	}
	free(text);
	return fclose(fp) == 0;
}

void EspSetApplicationName(const char *szApplicationName) { set_text(g_application, sizeof g_application, szApplicationName); }
int EspSetCompanyName(const char *szCompany) { return set_text(g_company, sizeof g_company, szCompany); }
int EspSetBasePath(const char *szPath) { return set_path(g_basePath, sizeof g_basePath, szPath); }
int EspSetStringPoolPath(const char *szPath) { return set_path(g_stringPoolPath, sizeof g_stringPoolPath, szPath); }
int EspSetStringPoolLanguage(const char *szLanguage) { return set_text(g_language, sizeof g_language, szLanguage); }
int EspSetStringPoolDefaultLanguage(const char *szLanguage) { return set_text(g_defaultLanguage, sizeof g_defaultLanguage, szLanguage); }
int EspSetDefaultConfigPath(const char *szPath) { return set_path(g_defaultConfigPath, sizeof g_defaultConfigPath, szPath); }
int EspSetUserConfigPath(const char *szPath) { return set_path(g_userConfigPath, sizeof g_userConfigPath, szPath); }
int EspSetApplicationConfigFileName(const char *szFileName) { return set_text(g_configFileName, sizeof g_configFileName, szFileName); }

/* The string of file/section/key in the language set, else in the default language, else "". Never NULL. */
const char *EspLoadString(const char *szFile, const char *szSection, const char *szKey)
{
	const char *languages[2] = { g_language, g_defaultLanguage };
	char path[PATH_MAX_LEN];
	int i;
	for (i = 0; i < 2; i++) {
		if (szFile == NULL || languages[i][0] == '\0') continue;
		if (g_stringPoolPath[0]) snprintf(path, sizeof path, "%s/%s/%s.ini", g_stringPoolPath, languages[i], szFile);
		else snprintf(path, sizeof path, "%s/stringpool/%s/%s.ini", g_basePath, languages[i], szFile);
		if (read_ini(path, szSection, szKey, g_loadedString)) return g_loadedString;
	}
	g_loadedString[0] = '\0';
	return g_loadedString;
}

int EspReadConfigString(const char *szSection, const char *szKey, char *szValue, const char *szFullPath)
{
	return read_ini(szFullPath, szSection, szKey, szValue);
}

int EspReadDefaultConfigString(const char *szSection, const char *szKey, char *szValue, const char *szFile)
{
	char path[PATH_MAX_LEN];
	snprintf(path, sizeof path, "%s/%s", g_defaultConfigPath, szFile ? szFile : g_configFileName);
	return read_ini(path, szSection, szKey, szValue);
}

int EspWriteConfigString(const char *szSection, const char *szKey, const char *szValue, const char *szFullPath)
{
	return write_ini(szFullPath, szSection, szKey, szValue);
}

int EspWriteConfigBool(const char *szSection, const char *szKey, int bValue, const char *szFullPath)
{
	return write_ini(szFullPath, szSection, szKey, bValue ? "True" : "False");
}
