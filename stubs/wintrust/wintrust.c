/*
 * Stand-in for Windows' wintrust.dll (WinVerifyTrust), built with gcc as libwintrust.so and put
 * beside BackgroundService.exe, where Mono finds it for [DllImport("wintrust.dll")].
 * There is no Authenticode trust store here: a file passes when it can be read and is a PE image
 * (MZ header whose e_lfanew points at a "PE\0\0" signature). Only the calls the service makes are
 * served: the generic verify action on a WINTRUST_FILE_INFO subject.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define TRUST_E_ACTION_UNKNOWN 0x800B0002u
#define TRUST_E_SUBJECT_FORM_UNKNOWN 0x800B0003u
#define TRUST_E_NOSIGNATURE 0x800B0100u
#define WTD_CHOICE_FILE 1u

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

typedef struct {
    uint32_t cbStruct;
    const void *pcwszFilePath;
    void *hFile;
    GUID *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct {
    uint32_t cbStruct;
    void *pPolicyCallbackData;
    void *pSIPClientData;
    uint32_t dwUIChoice;
    uint32_t fdwRevocationChecks;
    uint32_t dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
    uint32_t dwStateAction;
    void *hWVTStateData;
    void *pwszURLReference;
    uint32_t dwProvFlags;
    uint32_t dwUIContext;
    void *pSignatureSettings;
} WINTRUST_DATA;

/* WINTRUST_ACTION_GENERIC_VERIFY_V2 {00AAC56B-CD44-11d0-8CC2-00C04FC295EE} */
static const GUID generic_verify_v2 = { 0x00AAC56B, 0xCD44, 0x11d0, { 0x8C, 0xC2, 0x00, 0xC0, 0x4F, 0xC2, 0x95, 0xEE } };

/* The path arrives as UTF-16 (CharSet.Unicode on Windows) or UTF-8 (Mono's "Auto" on Linux). */
static void path_to_utf8(const void *src, char *dst, size_t size)
{
    const uint8_t *b = src;
    size_t n = 0;
    if (b[0] != 0 && b[1] == 0) {
        const uint16_t *w = src;
        for (; *w && n + 4 < size; w++) {
            uint32_t c = *w;
            if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000) {
                c = 0x10000 + ((c - 0xD800) << 10) + (w[1] - 0xDC00);
                w++;
            }
            if (c < 0x80) dst[n++] = (char)c;
            else if (c < 0x800) { dst[n++] = (char)(0xC0 | c >> 6); dst[n++] = (char)(0x80 | (c & 0x3F)); }
            else if (c < 0x10000) { dst[n++] = (char)(0xE0 | c >> 12); dst[n++] = (char)(0x80 | (c >> 6 & 0x3F)); dst[n++] = (char)(0x80 | (c & 0x3F)); }
            else { dst[n++] = (char)(0xF0 | c >> 18); dst[n++] = (char)(0x80 | (c >> 12 & 0x3F)); dst[n++] = (char)(0x80 | (c >> 6 & 0x3F)); dst[n++] = (char)(0x80 | (c & 0x3F)); }
        }
    } else {
        for (; b[n] && n + 1 < size; n++) dst[n] = (char)b[n];
    }
    dst[n] = 0;
}

static uint32_t check_pe(const char *path)
{
    uint8_t dos[64], sig[4];
    FILE *f = fopen(path, "rb");
    uint32_t result = TRUST_E_SUBJECT_FORM_UNKNOWN;
    if (!f) return TRUST_E_NOSIGNATURE;
    if (fread(dos, 1, sizeof dos, f) == sizeof dos && dos[0] == 'M' && dos[1] == 'Z') {
        long lfanew = dos[0x3C] | dos[0x3D] << 8 | dos[0x3E] << 16 | (long)dos[0x3F] << 24;
        if (fseek(f, lfanew, SEEK_SET) == 0 && fread(sig, 1, 4, f) == 4 && memcmp(sig, "PE\0\0", 4) == 0)
            result = 0;
    }
    fclose(f);
    return result;
}

uint32_t WinVerifyTrust(void *hwnd, const GUID *action, WINTRUST_DATA *data)
{
    char path[4096];
    (void)hwnd;
    if (!action || memcmp(action, &generic_verify_v2, sizeof(GUID)) != 0)
        return TRUST_E_ACTION_UNKNOWN;
    if (!data || data->dwUnionChoice != WTD_CHOICE_FILE || !data->pFile || !data->pFile->pcwszFilePath)
        return TRUST_E_SUBJECT_FORM_UNKNOWN;
    path_to_utf8(data->pFile->pcwszFilePath, path, sizeof path);
    return check_pe(path);
}
