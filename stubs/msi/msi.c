/*
 * Stand-in for Windows Installer (msi.dll), which does not exist here.
 * The installed products are read from a plain list (one product a line:
 * "{ProductCode} {UpgradeCode} Version ProductName"), named by the environment variable
 * MSI_STANDIN_PRODUCTS (default /var/lib/msi-standin/products). Queries answer from that list.
 * No package can be installed here: MsiInstallProduct and MsiApplyPatch answer
 * ERROR_INSTALL_FAILURE (1603) and change nothing.
 * Strings are UTF-16 (the callers use CharSet.Unicode).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>

typedef uint16_t WCHAR;
#define ERROR_SUCCESS 0u
#define ERROR_MORE_DATA 234u
#define ERROR_NO_MORE_ITEMS 259u
#define ERROR_UNKNOWN_PRODUCT 1605u
#define ERROR_UNKNOWN_PROPERTY 1608u
#define ERROR_INSTALL_FAILURE 1603u

static void to_ascii(const WCHAR *w, char *out, size_t size)
{
    size_t i = 0;
    if (w)
        for (; w[i] && i + 1 < size; i++)
            out[i] = (char)(w[i] < 128 ? w[i] : '?');
    out[i] = 0;
}

static void to_wide(const char *s, WCHAR *out)
{
    size_t i = 0;
    for (; s[i]; i++)
        out[i] = (WCHAR)(unsigned char)s[i];
    out[i] = 0;
}

/* Reads line number `index` matching column `column` == key; fills the fields. Returns 1 when found. */
static int find_product(int column, const char *key, unsigned index, char *product, char *upgrade, char *version, char *name)
{
    const char *path = getenv("MSI_STANDIN_PRODUCTS");
    FILE *f = fopen(path && *path ? path : "/var/lib/msi-standin/products", "r");
    char line[1024];
    unsigned found = 0;
    if (!f)
        return 0;
    while (fgets(line, sizeof line, f))
    {
        char p[64] = "", u[64] = "", v[64] = "";
        int n = 0;
        if (sscanf(line, "%63s %63s %63s %n", p, u, v, &n) < 3)
            continue;
        if (strcasecmp(column == 0 ? p : u, key) != 0)
            continue;
        if (found++ != index)
            continue;
        strcpy(product, p);
        strcpy(upgrade, u);
        strcpy(version, v);
        strncpy(name, line + n, 255);
        name[255] = 0;
        name[strcspn(name, "\r\n")] = 0;
        fclose(f);
        return 1;
    }
    fclose(f);
    return 0;
}

unsigned MsiEnumRelatedProducts(const WCHAR *upgradeCode, unsigned reserved, unsigned index, WCHAR *productBuf)
{
    char key[64], p[64], u[64], v[64], n[256];
    to_ascii(upgradeCode, key, sizeof key);
    if (!find_product(1, key, index, p, u, v, n))
        return ERROR_NO_MORE_ITEMS;
    to_wide(p, productBuf);
    return ERROR_SUCCESS;
}

unsigned MsiGetProductInfo(const WCHAR *product, const WCHAR *property, WCHAR *valueBuf, unsigned *valueLen)
{
    char key[64], prop[64], p[64], u[64], v[64], n[256];
    const char *value;
    size_t len;
    to_ascii(product, key, sizeof key);
    to_ascii(property, prop, sizeof prop);
    if (!find_product(0, key, 0, p, u, v, n))
        return ERROR_UNKNOWN_PRODUCT;
    if (strcmp(prop, "VersionString") == 0)
        value = v;
    else if (strcmp(prop, "ProductName") == 0 || strcmp(prop, "InstalledProductName") == 0)
        value = n;
    else if (strcmp(prop, "UpgradeCode") == 0)
        value = u;
    else
        return ERROR_UNKNOWN_PROPERTY;
    len = strlen(value);
    if (!valueBuf || !valueLen || *valueLen <= len)
    {
        if (valueLen)
            *valueLen = (unsigned)len;
        return valueBuf ? ERROR_MORE_DATA : ERROR_SUCCESS;
    }
    to_wide(value, valueBuf);
    *valueLen = (unsigned)len;
    return ERROR_SUCCESS;
}

/* The UI and log settings are kept, nothing is shown or logged. */
static unsigned ui_level = 5;
unsigned MsiSetInternalUI(unsigned level, void **window)
{
    unsigned old = ui_level;
    ui_level = level;
    return old;
}

unsigned MsiSetExternalUIRecord(void *handler, unsigned filter, void *context, void **previous)
{
    if (previous)
        *previous = NULL;
    return ERROR_SUCCESS;
}

unsigned MsiEnableLog(unsigned mode, const WCHAR *file, unsigned attributes)
{
    return ERROR_SUCCESS;
}

unsigned MsiInstallProduct(const WCHAR *package, const WCHAR *commandLine)
{
    return ERROR_INSTALL_FAILURE;
}

unsigned MsiApplyPatch(const WCHAR *patch, const WCHAR *product, int type, const WCHAR *commandLine)
{
    return ERROR_INSTALL_FAILURE;
}

unsigned MsiGetLastErrorRecord(void)
{
    return 0;
}
