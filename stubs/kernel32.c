/* Stand-in for the four Windows loader calls of kernel32.dll that DllInvok makes
 * (AddDllDirectory, LoadLibraryEx, GetProcAddress, FreeLibrary), over dlopen/dlsym/dlclose.
 * Mono maps "kernel32.dll" to its own process, so stubs/run loads this file with LD_PRELOAD. */
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

int AddDllDirectory(const char *dir)
{
    (void)dir;
    return 1;
}

void *LoadLibraryEx(const char *path, void *file, unsigned int flags)
{
    char *unix_path = strdup(path);
    void *handle;
    char *c;

    (void)file;
    (void)flags;
    for (c = unix_path; *c; c++)
        if (*c == '\\')
            *c = '/';
    handle = dlopen(unix_path, RTLD_NOW);
    free(unix_path);
    return handle;
}

void *GetProcAddress(void *module, const char *name)
{
    return dlsym(module, name);
}

int FreeLibrary(void *module)
{
    if (module == NULL)
        return 0;
    return dlclose(module) == 0;
}
