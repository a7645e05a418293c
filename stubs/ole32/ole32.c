/* Stand-in for the Windows shell's ShellLink COM object, which Mono creates through CoCreateInstance
   from ole32.dll (libole32.so on Linux). Only CLSID_ShellLink is served; its object answers IUnknown,
   IShellLinkW and IPersistFile. SetPath, SetDescription and SetIconLocation keep their strings and
   IPersistFile.Save writes them into the named file as plain text; the other methods return E_NOTIMPL. */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;

#define S_OK ((HRESULT)0)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_FAIL ((HRESULT)0x80004005)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)

#define SHELL_GUID(a) { a, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } }
static const GUID CLSID_ShellLink = SHELL_GUID(0x00021401);
static const GUID IID_IUnknown = SHELL_GUID(0x00000000);
static const GUID IID_IShellLinkW = SHELL_GUID(0x000214F9);
static const GUID IID_IPersistFile = SHELL_GUID(0x0000010B);

typedef struct
{
    void **shellLinkVtbl;
    void **persistFileVtbl;
    int refs;
    char *path, *description, *iconPath;
    int iconIndex;
} ShellLink;

/* Either interface pointer of the object back to the object. */
static ShellLink *Link(void *self, int persistFile)
{
    return (ShellLink *)((char *)self - (persistFile ? offsetof(ShellLink, persistFileVtbl) : 0));
}

static char *Utf8(const WCHAR *text)
{
    size_t n = 0;
    while (text[n])
        n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; out && i < n; i++)
    {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        if (c < 0x80)
            *p++ = (char)c;
        else if (c < 0x800)
            *p++ = (char)(0xC0 | c >> 6), *p++ = (char)(0x80 | (c & 0x3F));
        else if (c < 0x10000)
            *p++ = (char)(0xE0 | c >> 12), *p++ = (char)(0x80 | (c >> 6 & 0x3F)), *p++ = (char)(0x80 | (c & 0x3F));
        else
            *p++ = (char)(0xF0 | c >> 18), *p++ = (char)(0x80 | (c >> 12 & 0x3F)), *p++ = (char)(0x80 | (c >> 6 & 0x3F)), *p++ = (char)(0x80 | (c & 0x3F));
    }
    if (out)
        *p = 0;
    return out;
}

static HRESULT Keep(char **field, const WCHAR *text)
{
    free(*field);
    *field = Utf8(text);
    return *field ? S_OK : E_OUTOFMEMORY;
}

static HRESULT QueryInterface(ShellLink *link, const GUID *riid, void **ppv)
{
    if (!memcmp(riid, &IID_IUnknown, sizeof(GUID)) || !memcmp(riid, &IID_IShellLinkW, sizeof(GUID)))
        *ppv = &link->shellLinkVtbl;
    else if (!memcmp(riid, &IID_IPersistFile, sizeof(GUID)))
        *ppv = &link->persistFileVtbl;
    else
    {
        *ppv = NULL;
        return E_NOINTERFACE;
    }
    link->refs++;
    return S_OK;
}

static uint32_t Release(ShellLink *link)
{
    if (--link->refs)
        return link->refs;
    free(link->path);
    free(link->description);
    free(link->iconPath);
    free(link);
    return 0;
}

static HRESULT LinkQueryInterface(void *self, const GUID *riid, void **ppv) { return QueryInterface(Link(self, 0), riid, ppv); }
static uint32_t LinkAddRef(void *self) { return ++Link(self, 0)->refs; }
static uint32_t LinkRelease(void *self) { return Release(Link(self, 0)); }
static HRESULT FileQueryInterface(void *self, const GUID *riid, void **ppv) { return QueryInterface(Link(self, 1), riid, ppv); }
static uint32_t FileAddRef(void *self) { return ++Link(self, 1)->refs; }
static uint32_t FileRelease(void *self) { return Release(Link(self, 1)); }
static HRESULT NotImplemented(void) { return E_NOTIMPL; }

static HRESULT SetDescription(void *self, const WCHAR *name) { return Keep(&Link(self, 0)->description, name); }
static HRESULT SetPath(void *self, const WCHAR *file) { return Keep(&Link(self, 0)->path, file); }

static HRESULT SetIconLocation(void *self, const WCHAR *iconPath, int icon)
{
    Link(self, 0)->iconIndex = icon;
    return Keep(&Link(self, 0)->iconPath, iconPath);
}

static HRESULT Save(void *self, const WCHAR *fileName, int remember)
{
    ShellLink *link = Link(self, 1);
    char *name = Utf8(fileName);
    FILE *file = name ? fopen(name, "w") : NULL;
    free(name);
    if (!file)
        return E_FAIL;
    fprintf(file, "Path=%s\nDescription=%s\nIconLocation=%s,%d\n", link->path ? link->path : "",
            link->description ? link->description : "", link->iconPath ? link->iconPath : "", link->iconIndex);
    return fclose(file) ? E_FAIL : S_OK;
}

#define NI (void *)NotImplemented
/* IShellLinkW: IUnknown, then GetPath ... SetPath in the order the interface declares them. */
static void *ShellLinkVtbl[] = { (void *)LinkQueryInterface, (void *)LinkAddRef, (void *)LinkRelease,
    NI, NI, NI, NI, (void *)SetDescription, NI, NI, NI, NI, NI, NI, NI, NI, NI, (void *)SetIconLocation, NI, NI, (void *)SetPath };
/* IPersistFile: IUnknown, GetClassID, IsDirty, Load, Save, SaveCompleted, GetCurFile. */
static void *PersistFileVtbl[] = { (void *)FileQueryInterface, (void *)FileAddRef, (void *)FileRelease,
    NI, NI, NI, (void *)Save, NI, NI };

HRESULT CoCreateInstance(const GUID *rclsid, void *outer, uint32_t context, const GUID *riid, void **ppv)
{
    *ppv = NULL;
    if (memcmp(rclsid, &CLSID_ShellLink, sizeof(GUID)))
        return REGDB_E_CLASSNOTREG;
    ShellLink *link = calloc(1, sizeof(ShellLink));
    if (!link)
        return E_OUTOFMEMORY;
    link->shellLinkVtbl = ShellLinkVtbl;
    link->persistFileVtbl = PersistFileVtbl;
    link->refs = 1;
    HRESULT result = QueryInterface(link, riid, ppv);
    Release(link);
    return result;
}
