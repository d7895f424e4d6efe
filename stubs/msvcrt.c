/* Stand-in for the msvcrt.dll function that glibc lacks (_recalloc), for a 32-bit Linux process
 * (gcc -m32). Mono already maps malloc, calloc and free to glibc, so the blocks are glibc's. */
#include <malloc.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* Resizes memory to count * size bytes and zeroes every byte past the old block's end. */
void *_recalloc(void *memory, size_t count, size_t size)
{
    size_t old_size = memory != NULL ? malloc_usable_size(memory) : 0;
    size_t new_size;
    unsigned char *block;
    if (size != 0 && count > SIZE_MAX / size)
        return NULL;
    new_size = count * size;
    block = realloc(memory, new_size);
    if (block != NULL && new_size > old_size)
        memset(block + old_size, 0, malloc_usable_size(block) - old_size);
    return block;
}
