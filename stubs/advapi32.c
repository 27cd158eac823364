/*
 * Stand-in for Windows' advapi32.dll (not the real one): the four registry calls that
 * InstallerClass declares for its 64-bit branch, built as libadvapi32.so for Mono.
 * Strings arrive as UTF-8 char*, key handles as unsigned int. A handle from RegCreateKeyEx or
 * RegOpenKeyEx remembers its key's path under HKEY_LOCAL_MACHINE; RegSetValueEx appends
 * "HKLM\<sub key>\<value name>=<data>" to stubs.log in the working folder. Every call returns 0
 * (ERROR_SUCCESS).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define HKEY_LOCAL_MACHINE 0x80000002u
#define MAX_KEYS 64

static char *keys[MAX_KEYS]; /* handle h is keys[h - 1] */

static const char *key_path(unsigned int hKey)
{
    return (hKey == HKEY_LOCAL_MACHINE || hKey == 0 || hKey > MAX_KEYS || !keys[hKey - 1]) ? "" : keys[hKey - 1];
}

static unsigned int open_key(unsigned int hKey, const char *subKey)
{
    const char *parent = key_path(hKey);
    for (unsigned int h = 1; h <= MAX_KEYS; h++) {
        if (!keys[h - 1]) {
            keys[h - 1] = malloc(strlen(parent) + strlen(subKey) + 2);
            sprintf(keys[h - 1], "%s%s%s", parent, *parent ? "\\" : "", subKey);
            return h;
        }
    }
    return 0;
}

int RegCreateKeyEx(unsigned int hKey, const char *lpSubKey, int Reserved, const char *lpClass, int dwOptions,
                   int samDesired, int *lpSecurityAttributes, unsigned int *phkResult, int *lpdwDisposition)
{
    *phkResult = open_key(hKey, lpSubKey);
    return 0;
}

int RegOpenKeyEx(unsigned int hKey, const char *subKey, int ulOptions, int samDesired, unsigned int *hkResult)
{
    *hkResult = open_key(hKey, subKey);
    return 0;
}

int RegSetValueEx(unsigned int hKey, const char *lpValueName, int Reserved, int dwType, const char *lpData, int cbData)
{
    FILE *log = fopen("stubs.log", "a");
    if (!log)
        return 0;
    fprintf(log, "HKLM\\%s\\%s=%.*s\n", key_path(hKey), lpValueName, cbData > 0 ? cbData - 1 : 0, lpData);
    fclose(log);
    return 0;
}

int RegCloseKey(unsigned int hKey)
{
    if (hKey >= 1 && hKey <= MAX_KEYS) {
        free(keys[hKey - 1]);
        keys[hKey - 1] = NULL;
    }
    return 0;
}
