/* Stands in for the Windows DLL functions the add-in's generated PInvoke class reaches on a job's path
 * (SHLWAPI HashData, USER32 FindWindowExW/SetWindowTextW). Built by win32.targets into libSHLWAPI.so and
 * libUSER32.so beside the build outputs, where Mono finds a DllImport("SHLWAPI.dll") / ("USER32.dll"). */
#include <stdint.h>
#include <stddef.h>

static uint64_t mix(uint64_t z)
{
    z = (z ^ (z >> 30)) * 0xbf58476d1ce4e5b9ULL;
    z = (z ^ (z >> 27)) * 0x94d049bb133111ebULL;
    return z ^ (z >> 31);
}

/* FNV-1a over the bytes, spread over cbHash bytes; returns S_OK. */
int32_t HashData(const uint8_t *pbData, uint32_t cbData, uint8_t *pbHash, uint32_t cbHash)
{
    uint64_t h = 0xcbf29ce484222325ULL, w = 0;
    for (uint32_t i = 0; i < cbData; i++)
        h = (h ^ pbData[i]) * 0x100000001b3ULL;
    for (uint32_t i = 0; i < cbHash; i++) {
        if (i % 8 == 0)
            w = mix(h + i / 8);
        pbHash[i] = (uint8_t)(w >> (8 * (i % 8)));
    }
    return 0;
}

/* No Win32 windows exist here: no window is found and no window text is set. */
void *FindWindowExW(void *hWndParent, void *hWndChildAfter, const void *lpszClass, const void *lpszWindow)
{
    return NULL;
}

int32_t SetWindowTextW(void *hWnd, const void *lpString)
{
    return 0;
}
