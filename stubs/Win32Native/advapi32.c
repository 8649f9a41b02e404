/*
 * Stand-in for the Windows registry functions of advapi32.dll that DalteRia's code calls through
 * P/Invoke (setup.exe's SetupRegister, the toolkit's Util.ReadRegKey). Mono maps advapi32.dll to
 * this library with a dllmap line in the assembly's .config. The keys are kept in Mono's own
 * registry store, the one Microsoft.Win32.Registry reads: one folder per key, lower-cased, under
 * $MONO_REGISTRY_PATH (else /etc/mono/registry) for the machine hives and ~/.mono/registry for
 * HKEY_CURRENT_USER, with the key's values in its values.xml. There is a single registry view, so
 * the KEY_WOW64_* access bits change nothing. Strings arrive as UTF-8, except RegOpenKeyExW's.
 */
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_DATA 13
#define ERROR_MORE_DATA 234
#define REG_SZ 1
#define REG_EXPAND_SZ 2

typedef struct { char path[4096]; } Key;

/* The folder of a predefined root key (HKEY_CLASSES_ROOT .. HKEY_USERS) or of an opened key. */
static int key_dir(uintptr_t hkey, char *out, size_t size)
{
    const char *hives[] = { "ClassesRoot", "CurrentUser", "LocalMachine", "Users" };
    const char *store;
    if (hkey < 0x80000000u || hkey > 0x80000003u) {
        if (hkey == 0)
            return 0;
        snprintf(out, size, "%s", ((Key *)hkey)->path);
        return 1;
    }
    if (hkey == 0x80000001u) {
        const char *home = getenv("HOME");
        snprintf(out, size, "%s/.mono/registry/CurrentUser", home ? home : "");
        return 1;
    }
    store = getenv("MONO_REGISTRY_PATH");
    snprintf(out, size, "%s/%s", store ? store : "/etc/mono/registry", hives[hkey - 0x80000000u]);
    return 1;
}

/* Full folder of sub under hkey: backslashes become slashes and the name is lower-cased. */
static int sub_dir(uintptr_t hkey, const char *sub, char *out, size_t size)
{
    size_t n;
    if (!key_dir(hkey, out, size))
        return 0;
    n = strlen(out);
    if (sub && *sub && n + 1 < size) {
        out[n++] = '/';
        for (; *sub && n + 1 < size; sub++)
            out[n++] = *sub == '\\' ? '/' : (char)tolower((unsigned char)*sub);
        out[n] = 0;
        while (n > 0 && out[n - 1] == '/')
            out[--n] = 0;
    }
    return 1;
}

static int is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static int mkdirs(char *path)
{
    char *p;
    for (p = path + 1; *p; p++) {
        if (*p == '/') {
            *p = 0;
            if (mkdir(path, 0755) != 0 && errno != EEXIST)
                return 0;
            *p = '/';
        }
    }
    return mkdir(path, 0755) == 0 || errno == EEXIST;
}

static uintptr_t new_key(const char *path)
{
    Key *k = malloc(sizeof(Key));
    snprintf(k->path, sizeof k->path, "%s", path);
    return (uintptr_t)k;
}

static int open_key(uintptr_t hkey, const char *sub, uintptr_t *result)
{
    char path[4096];
    *result = 0;
    if (!sub_dir(hkey, sub, path, sizeof path))
        return ERROR_INVALID_HANDLE;
    if (!is_dir(path))
        return ERROR_FILE_NOT_FOUND;
    *result = new_key(path);
    return ERROR_SUCCESS;
}

int RegOpenKeyExW(uintptr_t hkey, const uint16_t *sub, unsigned options, int sam, uintptr_t *result)
{
    char utf8[4096];
    size_t n = 0;
    for (; sub && *sub && n + 4 < sizeof utf8; sub++) {
        unsigned c = *sub;
        if (c < 0x80) {
            utf8[n++] = (char)c;
        } else if (c < 0x800) {
            utf8[n++] = (char)(0xC0 | c >> 6);
            utf8[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            utf8[n++] = (char)(0xE0 | c >> 12);
            utf8[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            utf8[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    utf8[n] = 0;
    return open_key(hkey, utf8, result);
}

int RegCreateKeyEx(uintptr_t hkey, const char *sub, unsigned reserved, const char *cls, unsigned options,
                   int sam, void *security, uintptr_t *result, unsigned *disposition)
{
    char path[4096];
    int existed;
    *result = 0;
    if (!sub_dir(hkey, sub, path, sizeof path))
        return ERROR_INVALID_HANDLE;
    existed = is_dir(path);
    if (!mkdirs(path))
        return ERROR_ACCESS_DENIED;
    if (disposition)
        *disposition = existed ? 2 /* REG_OPENED_EXISTING_KEY */ : 1 /* REG_CREATED_NEW_KEY */;
    *result = new_key(path);
    return ERROR_SUCCESS;
}

int RegCloseKey(uintptr_t hkey)
{
    if (hkey >= 0x80000000u && hkey <= 0x80000003u)
        return ERROR_SUCCESS;
    free((Key *)hkey);
    return ERROR_SUCCESS;
}

static int delete_key(uintptr_t hkey, const char *sub)
{
    char path[4096], values[4400];
    DIR *dir;
    struct dirent *e;
    if (!sub_dir(hkey, sub, path, sizeof path))
        return ERROR_INVALID_HANDLE;
    if (!is_dir(path))
        return ERROR_FILE_NOT_FOUND;
    /* Like Windows, a key that still has subkeys is not deleted. */
    if ((dir = opendir(path)) == NULL)
        return ERROR_ACCESS_DENIED;
    while ((e = readdir(dir)) != NULL) {
        snprintf(values, sizeof values, "%s/%s", path, e->d_name);
        if (strcmp(e->d_name, ".") && strcmp(e->d_name, "..") && is_dir(values)) {
            closedir(dir);
            return ERROR_ACCESS_DENIED;
        }
    }
    closedir(dir);
    snprintf(values, sizeof values, "%s/values.xml", path);
    unlink(values);
    return rmdir(path) == 0 ? ERROR_SUCCESS : ERROR_ACCESS_DENIED;
}

int RegDeleteKeyEx(uintptr_t hkey, const char *sub, int sam, int reserved)
{
    return delete_key(hkey, sub);
}

int RegDeleteKey(uintptr_t hkey, const char *sub)
{
    return delete_key(hkey, sub);
}

/* values.xml holds <value name="..." type="string">text</value> entries, XML-escaped. */
static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    long size;
    char *text;
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    fseek(f, 0, SEEK_SET);
    text = calloc(1, size + 1);
    if (fread(text, 1, size, f) != (size_t)size)
        text[0] = 0;
    fclose(f);
    return text;
}

static void unescape(const char *from, size_t len, char *to)
{
    const char *ent[] = { "&lt;", "<", "&gt;", ">", "&amp;", "&", "&quot;", "\"", "&apos;", "'" };
    const char *end = from + len;
    int i;
    while (from < end) {
        for (i = 0; i < 10; i += 2) {
            if (strncmp(from, ent[i], strlen(ent[i])) == 0) {
                *to++ = ent[i + 1][0];
                from += strlen(ent[i]);
                break;
            }
        }
        if (i == 10)
            *to++ = *from++;
    }
    *to = 0;
}

static void escape(const char *from, FILE *f)
{
    for (; *from; from++) {
        switch (*from) {
        case '<': fputs("&lt;", f); break;
        case '>': fputs("&gt;", f); break;
        case '&': fputs("&amp;", f); break;
        case '"': fputs("&quot;", f); break;
        case '\'': fputs("&apos;", f); break;
        default: fputc(*from, f);
        }
    }
}

/* An attribute's unescaped value, read from the element that starts at elem. */
static int attribute(const char *elem, const char *end, const char *name, char *out, size_t size)
{
    char pattern[32];
    const char *p, *q;
    snprintf(pattern, sizeof pattern, "%s=\"", name);
    p = strstr(elem, pattern);
    if (!p || p > end)
        return 0;
    p += strlen(pattern);
    q = strchr(p, '"');
    if (!q || (size_t)(q - p) >= size)
        return 0;
    unescape(p, q - p, out);
    return 1;
}

/* Finds the entry of value name (case-insensitive; "" is the default value): its extent in the
   text, its type and the extent of its escaped data. */
static int find_value(const char *text, const char *name, const char **start, const char **stop,
                      char *type, const char **data, size_t *len)
{
    const char *p = text, *tag_end, *close;
    char entry_name[1024];
    while ((p = strstr(p, "<value ")) != NULL) {
        tag_end = strchr(p, '>');
        if (!tag_end)
            return 0;
        if (attribute(p, tag_end, "name", entry_name, sizeof entry_name) && strcasecmp(entry_name, name) == 0) {
            if (!attribute(p, tag_end, "type", type, 32))
                type[0] = 0;
            *start = p;
            if (tag_end[-1] == '/') {
                *data = tag_end;
                *len = 0;
                *stop = tag_end + 1;
            } else {
                close = strstr(tag_end, "</value>");
                if (!close)
                    return 0;
                *data = tag_end + 1;
                *len = close - *data;
                *stop = close + strlen("</value>");
            }
            return 1;
        }
        p = tag_end;
    }
    return 0;
}

int RegSetValueEx(uintptr_t hkey, const char *name, int reserved, int type, const char *data, int cb)
{
    char path[4200], type_found[32];
    char *text, *values_end;
    const char *start, *stop, *found;
    size_t len;
    FILE *f;
    if (hkey == 0 || (hkey >= 0x80000000u && hkey <= 0x80000003u))
        return ERROR_INVALID_HANDLE;
    if (type != REG_SZ && type != REG_EXPAND_SZ)
        return ERROR_INVALID_DATA;
    snprintf(path, sizeof path, "%s/values.xml", ((Key *)hkey)->path);
    text = read_file(path);
    if (!text)
        text = strdup("<values>\n</values>\n");
    if (!name)
        name = "";
    f = fopen(path, "wb");
    if (!f) {
        free(text);
        return ERROR_ACCESS_DENIED;
    }
    /* Writes the file back without this value's old entry, the new one before </values>. */
    if (find_value(text, name, &start, &stop, type_found, &found, &len)) {
        fwrite(text, 1, start - text, f);
        memmove(text, stop, strlen(stop) + 1);
    }
    values_end = strstr(text, "</values>");
    if (!values_end)
        values_end = text + strlen(text);
    fwrite(text, 1, values_end - text, f);
    fputs("<value name=\"", f);
    escape(name, f);
    fprintf(f, "\"\ntype=\"%s\">", type == REG_SZ ? "string" : "expand");
    escape(data ? data : "", f);
    fputs("</value>\n</values>\n", f);
    fclose(f);
    free(text);
    return ERROR_SUCCESS;
}

int RegQueryValueEx(uintptr_t hkey, const char *name, int reserved, unsigned *type, char *data, int *cb)
{
    char path[4200], type_found[32];
    char *text, *value;
    const char *start, *stop, *found;
    size_t len;
    int result = ERROR_SUCCESS;
    if (hkey == 0 || (hkey >= 0x80000000u && hkey <= 0x80000003u))
        return ERROR_INVALID_HANDLE;
    snprintf(path, sizeof path, "%s/values.xml", ((Key *)hkey)->path);
    text = read_file(path);
    if (!text || !find_value(text, name ? name : "", &start, &stop, type_found, &found, &len)) {
        free(text);
        return ERROR_FILE_NOT_FOUND;
    }
    if (strcmp(type_found, "string") && strcmp(type_found, "expand")) {
        free(text);
        return ERROR_INVALID_DATA;
    }
    value = malloc(len + 1);
    unescape(found, len, value);
    if (type)
        *type = strcmp(type_found, "string") == 0 ? REG_SZ : REG_EXPAND_SZ;
    if (data && (size_t)*cb < strlen(value) + 1)
        result = ERROR_MORE_DATA;
    else if (data)
        strcpy(data, value);
    *cb = (int)strlen(value) + 1;
    free(value);
    free(text);
    return result;
}
