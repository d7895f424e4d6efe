/* Stand-in for the Windows KERNEL32.dll functions that GardaLin calls, for a 32-bit Linux
 * process (gcc -m32). Each one does the work of the Windows function it replaces; code pages 3
 * (CP_THREAD_ACP) and 65001 are UTF-8 here. StdCall, as the Windows exports are. */
#include <stdint.h>
#include <string.h>
#include <time.h>

#define WINAPI __attribute__((stdcall))
#define ERROR_INSUFFICIENT_BUFFER 122u
#define ERROR_INVALID_PARAMETER 87u

static __thread uint32_t last_error;
static uintptr_t pointer_cookie;

uint32_t WINAPI GetLastError(void)
{
    return last_error;
}

/* a * b / c with a 64-bit product, rounded half away from zero; -1 for c == 0 or overflow. */
int32_t WINAPI MulDiv(int32_t a, int32_t b, int32_t c)
{
    int64_t product = (int64_t)a * b;
    int negative = (product < 0) != (c < 0);
    uint64_t magnitude = product < 0 ? (uint64_t)-product : (uint64_t)product;
    uint64_t divisor = c < 0 ? (uint64_t)-(int64_t)c : (uint64_t)c;
    uint64_t quotient;
    if (divisor == 0)
        return -1;
    quotient = (magnitude + divisor / 2) / divisor;
    if (quotient > 2147483647u)
        return -1;
    return negative ? -(int32_t)quotient : (int32_t)quotient;
}

/* Pointers are XORed with a per-process cookie, set when the library loads, so
 * Decode(Encode(p)) == p on every thread. */
static void __attribute__((constructor)) set_cookie(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    pointer_cookie = ((uintptr_t)now.tv_nsec ^ (uintptr_t)&now ^ 0x5a5a5a5au) | 1u;
}

void *WINAPI EncodePointer(void *ptr)
{
    return (void *)((uintptr_t)ptr ^ pointer_cookie);
}

void *WINAPI DecodePointer(void *ptr)
{
    return (void *)((uintptr_t)ptr ^ pointer_cookie);
}

int32_t WINAPI lstrlenW(const uint16_t *text)
{
    int32_t length = 0;
    if (text == NULL)
        return 0;
    while (text[length] != 0)
        length++;
    return length;
}

int32_t WINAPI lstrlenA(const char *text)
{
    return text == NULL ? 0 : (int32_t)strlen(text);
}

void WINAPI Sleep(uint32_t milliseconds)
{
    struct timespec wait = { milliseconds / 1000u, (long)(milliseconds % 1000u) * 1000000L };
    while (nanosleep(&wait, &wait) != 0)
        ;
}

/* A CRITICAL_SECTION here owns no system resources; a deleted one is left zeroed. */
void WINAPI DeleteCriticalSection(void *section)
{
    memset(section, 0, 24);
}

static int is_utf8(uint32_t code_page)
{
    return code_page == 3u || code_page == 65001u;
}

/* Reads one code point from UTF-16; a lone surrogate becomes U+FFFD. */
static uint32_t next_utf16(const uint16_t *text, int32_t length, int32_t *index)
{
    uint32_t unit = text[(*index)++];
    if (unit >= 0xD800 && unit < 0xDC00 && *index < length
        && text[*index] >= 0xDC00 && text[*index] < 0xE000)
        return 0x10000 + ((unit - 0xD800) << 10) + (text[(*index)++] - 0xDC00);
    if (unit >= 0xD800 && unit < 0xE000)
        return 0xFFFD;
    return unit;
}

int32_t WINAPI WideCharToMultiByte(uint32_t code_page, uint32_t flags, const uint16_t *wide,
    int32_t wide_length, char *multi, int32_t multi_size, const char *default_char,
    int32_t *used_default)
{
    int32_t index = 0, written = 0;
    (void)flags;
    if (!is_utf8(code_page) || wide == NULL || wide_length == 0 || multi_size < 0
        || default_char != NULL || used_default != NULL) {
        last_error = ERROR_INVALID_PARAMETER;
        return 0;
    }
    if (wide_length < 0)
        wide_length = lstrlenW(wide) + 1;
    while (index < wide_length) {
        uint32_t code = next_utf16(wide, wide_length, &index);
        unsigned char bytes[4];
        int32_t count, i;
        if (code < 0x80) {
            bytes[0] = (unsigned char)code;
            count = 1;
        } else if (code < 0x800) {
            bytes[0] = (unsigned char)(0xC0 | (code >> 6));
            bytes[1] = (unsigned char)(0x80 | (code & 0x3F));
            count = 2;
        } else if (code < 0x10000) {
            bytes[0] = (unsigned char)(0xE0 | (code >> 12));
            bytes[1] = (unsigned char)(0x80 | ((code >> 6) & 0x3F));
            bytes[2] = (unsigned char)(0x80 | (code & 0x3F));
            count = 3;
        } else {
            bytes[0] = (unsigned char)(0xF0 | (code >> 18));
            bytes[1] = (unsigned char)(0x80 | ((code >> 12) & 0x3F));
            bytes[2] = (unsigned char)(0x80 | ((code >> 6) & 0x3F));
            bytes[3] = (unsigned char)(0x80 | (code & 0x3F));
            count = 4;
        }
        if (multi_size != 0) {
            if (written + count > multi_size) {
                last_error = ERROR_INSUFFICIENT_BUFFER;
                return 0;
            }
            for (i = 0; i < count; i++)
                multi[written + i] = (char)bytes[i];
        }
        written += count;
    }
    return written;
}

/* Reads one code point from UTF-8; a malformed sequence gives U+FFFD for its first byte. */
static uint32_t next_utf8(const unsigned char *text, int32_t length, int32_t *index)
{
    uint32_t lead = text[(*index)++], code, minimum;
    int32_t more, i;
    if (lead < 0x80)
        return lead;
    if (lead >= 0xC2 && lead < 0xE0) {
        more = 1; code = lead & 0x1F; minimum = 0x80;
    } else if (lead >= 0xE0 && lead < 0xF0) {
        more = 2; code = lead & 0x0F; minimum = 0x800;
    } else if (lead >= 0xF0 && lead < 0xF5) {
        more = 3; code = lead & 0x07; minimum = 0x10000;
    } else {
        return 0xFFFD;
    }
    if (*index + more > length)
        return 0xFFFD;
    for (i = 0; i < more; i++) {
        if ((text[*index + i] & 0xC0) != 0x80)
            return 0xFFFD;
        code = (code << 6) | (text[*index + i] & 0x3F);
    }
    if (code < minimum || code > 0x10FFFF || (code >= 0xD800 && code < 0xE000))
        return 0xFFFD;
    *index += more;
    return code;
}

int32_t WINAPI MultiByteToWideChar(uint32_t code_page, uint32_t flags, const char *multi,
    int32_t multi_length, uint16_t *wide, int32_t wide_size)
{
    int32_t index = 0, written = 0;
    (void)flags;
    if (!is_utf8(code_page) || multi == NULL || multi_length == 0 || wide_size < 0) {
        last_error = ERROR_INVALID_PARAMETER;
        return 0;
    }
    if (multi_length < 0)
        multi_length = (int32_t)strlen(multi) + 1;
    while (index < multi_length) {
        uint32_t code = next_utf8((const unsigned char *)multi, multi_length, &index);
        int32_t count = code >= 0x10000 ? 2 : 1;
        if (wide_size != 0) {
            if (written + count > wide_size) {
                last_error = ERROR_INSUFFICIENT_BUFFER;
                return 0;
            }
            if (count == 2) {
                wide[written] = (uint16_t)(0xD800 + ((code - 0x10000) >> 10));
                wide[written + 1] = (uint16_t)(0xDC00 + ((code - 0x10000) & 0x3FF));
            } else {
                wide[written] = (uint16_t)code;
            }
        }
        written += count;
    }
    return written;
}
