/* Stand-in for the Windows OLEAUT32.dll functions that GardaLin calls, for a 32-bit Linux
 * process (gcc -m32). A BSTR is a 4-byte byte length, then the bytes, then a 2-byte null; the
 * pointer handed out is the one past the length. StdCall, as the Windows exports are. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define WINAPI __attribute__((stdcall))
#define S_OK 0
#define E_OUTOFMEMORY ((int32_t)0x8007000E)
#define DISP_E_BADVARTYPE ((int32_t)0x80020008)
#define VT_BSTR 8
#define VT_DISPATCH 9
#define VT_UNKNOWN 13
#define VT_BYREF 0x4000

typedef struct {
    uint16_t vt;
    uint16_t reserved[3];
    union {
        uint16_t *bstr;
        void **unknown;
        uint32_t words[2];
    } value;
} VARIANT;

uint16_t *WINAPI SysAllocStringByteLen(const char *text, uint32_t length)
{
    unsigned char *block;
    if (length > 0xFFFFFFF0u)
        return NULL;
    block = malloc((size_t)length + 7u);
    if (block == NULL)
        return NULL;
    memcpy(block, &length, 4);
    if (text != NULL)
        memcpy(block + 4, text, length);
    memset(block + 4 + length, 0, 3);
    return (uint16_t *)(block + 4);
}

uint32_t WINAPI SysStringByteLen(const uint16_t *bstr)
{
    uint32_t length = 0;
    if (bstr != NULL)
        memcpy(&length, (const unsigned char *)bstr - 4, 4);
    return length;
}

/* Calls IUnknown's AddRef (slot 1) or Release (slot 2). */
static void call_unknown(void **unknown, int slot)
{
    typedef uint32_t (WINAPI *method)(void *);
    if (unknown != NULL)
        ((method)(*(void ***)unknown)[slot])(unknown);
}

static void clear(VARIANT *variant)
{
    if (variant->vt == VT_BSTR && variant->value.bstr != NULL)
        free((unsigned char *)variant->value.bstr - 4);
    else if (variant->vt == VT_UNKNOWN || variant->vt == VT_DISPATCH)
        call_unknown(variant->value.unknown, 2);
    variant->vt = 0;
}

/* Clears the destination, then copies: a BSTR gets its own copy, an interface is AddRef'ed and a
 * by-reference variant keeps its pointer. Types past VT_UINT (23) are refused. */
int32_t WINAPI VariantCopy(VARIANT *destination, const VARIANT *source)
{
    uint16_t type = source->vt & (uint16_t)~VT_BYREF;
    if (type > 23 || type == 15)
        return DISP_E_BADVARTYPE;
    if (destination == source)
        return S_OK;
    clear(destination);
    if (source->vt == VT_BSTR && source->value.bstr != NULL) {
        uint16_t *copy = SysAllocStringByteLen((const char *)source->value.bstr,
            SysStringByteLen(source->value.bstr));
        if (copy == NULL)
            return E_OUTOFMEMORY;
        *destination = *source;
        destination->value.bstr = copy;
        return S_OK;
    }
    *destination = *source;
    if (source->vt == VT_UNKNOWN || source->vt == VT_DISPATCH)
        call_unknown(source->value.unknown, 1);
    return S_OK;
}
