/* Stand-in for Windows CE's coredll.dll, built as coredll.dll.so: only GetModuleFileName, which
   the library calls to find the running program's folder. */
#include <stdint.h>
#include <string.h>
#include <unistd.h>

/* hModule NULL: the path of the running executable, cut to fit size; returns its length, 0 on failure. */
uint32_t GetModuleFileName(void *hModule, char *buffer, int size)
{
    char path[4096];
    ssize_t len = readlink("/proc/self/exe", path, sizeof path);
    if (hModule || len <= 0 || size <= 0)
        return 0;
    if (len > size - 1)
        len = size - 1;
    memcpy(buffer, path, len);
    buffer[len] = 0;
    return (uint32_t)len;
}
