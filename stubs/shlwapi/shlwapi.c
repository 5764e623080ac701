/*
 * Stand-in for shlwapi.dll's StrCmpLogicalW (Windows Shell Lightweight Utility Functions) on
 * systems without it. OEMFDTContainer.Controls.NetworkViewControl declares
 *     [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
 *     static extern int StrCmpLogicalW(string x, string y);
 * so both strings arrive as NUL-terminated UTF-16 (LPWStr). Mono finds this library as
 * libshlwapi.so next to the program for the name "shlwapi.dll".
 *
 * Natural, case-insensitive order: a run of ASCII digits compares by its numeric value (any
 * length, leading zeros ignored), every other character compares case-insensitively by its
 * lower-case UTF-16 code unit. "dev1" < "Dev2" < "dev10". Returns <0, 0 or >0; a NULL string sorts
 * before any other string.
 */
#include <stddef.h>
#include <stdint.h>

#if defined(_WIN32)
#define SHLWAPI_EXPORT __declspec(dllexport)
#else
#define SHLWAPI_EXPORT __attribute__((visibility("default")))
#endif

static int is_digit(uint16_t c)
{
    return c >= '0' && c <= '9';
}

/* Simple case folding for the common alphabets: ASCII, Latin-1, Latin Extended-A, Greek,
 * Cyrillic and the full-width Latin letters. */
static uint16_t to_lower(uint16_t c)
{
    if (c < 0x80) {
        return (c >= 'A' && c <= 'Z') ? (uint16_t)(c + 0x20) : c;
    }
    if (c >= 0xC0 && c <= 0xDE && c != 0xD7) {              /* Latin-1 À..Þ except × */
        return (uint16_t)(c + 0x20);
    }
    if (c >= 0x100 && c <= 0x137) {                          /* Latin Extended-A, even = upper */
        return (uint16_t)(c | 1);
    }
    if ((c >= 0x139 && c <= 0x148) || (c >= 0x179 && c <= 0x17E)) { /* odd = upper */
        return (c & 1) ? (uint16_t)(c + 1) : c;
    }
    if (c >= 0x14A && c <= 0x177) {                          /* even = upper */
        return (uint16_t)(c | 1);
    }
    if (c == 0x178) {                                        /* Ÿ */
        return 0xFF;
    }
    if (c >= 0x391 && c <= 0x3AB && c != 0x3A2) {            /* Greek capitals */
        return (uint16_t)(c + 0x20);
    }
    if (c >= 0x410 && c <= 0x42F) {                          /* Cyrillic А..Я */
        return (uint16_t)(c + 0x20);
    }
    if (c >= 0x400 && c <= 0x40F) {                          /* Cyrillic Ѐ..Џ */
        return (uint16_t)(c + 0x50);
    }
    if (c >= 0xFF21 && c <= 0xFF3A) {                        /* full-width Ａ..Ｚ */
        return (uint16_t)(c + 0x20);
    }
    return c;
}

/* Compares the digit runs starting at *pa and *pb by value and moves both past their run. */
static int compare_numbers(const uint16_t **pa, const uint16_t **pb)
{
    const uint16_t *a = *pa;
    const uint16_t *b = *pb;
    const uint16_t *a_end;
    const uint16_t *b_end;
    size_t a_len;
    size_t b_len;
    int result = 0;

    while (*a == '0') {
        a++;
    }
    while (*b == '0') {
        b++;
    }
    for (a_end = a; is_digit(*a_end); a_end++) {
    }
    for (b_end = b; is_digit(*b_end); b_end++) {
    }

    a_len = (size_t)(a_end - a);
    b_len = (size_t)(b_end - b);
    if (a_len != b_len) {
        /* More significant digits means a larger number. */
        result = a_len < b_len ? -1 : 1;
    } else {
        for (; a < a_end; a++, b++) {
            if (*a != *b) {
                result = *a < *b ? -1 : 1;
                break;
            }
        }
    }

    *pa = a_end;
    *pb = b_end;
    return result;
}

SHLWAPI_EXPORT int StrCmpLogicalW(const uint16_t *a, const uint16_t *b)
{
    if (a == b) {
        return 0;
    }
    if (a == NULL) {
        return -1;
    }
    if (b == NULL) {
        return 1;
    }

    while (*a != 0 && *b != 0) {
        if (is_digit(*a) && is_digit(*b)) {
            int result = compare_numbers(&a, &b);
            if (result != 0) {
                return result;
            }
        } else {
            uint16_t ca = to_lower(*a);
            uint16_t cb = to_lower(*b);
            if (ca != cb) {
                return ca < cb ? -1 : 1;
            }
            a++;
            b++;
        }
    }

    /* The shorter string (a prefix of the other) comes first. */
    if (*a == 0 && *b == 0) {
        return 0;
    }
    return *a == 0 ? -1 : 1;
}
