/* Stand-in for the Windows and C++ runtime natives that the module binds by name (kernel32,
 * advapi32, the CRT start, operator new and delete, the std lock): the module's 32-bit layouts
 * keep pointers in 4-byte ints, so new hands out memory below 2 GB and LoadLibraryA small handles.
 * The registry is a text file named by the WINSTUB_REGISTRY setting (see README.md). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/mman.h>
#include <unistd.h>

/* The Windows CRT start: nothing to set up on this platform. */
int _DllMainCRTStartup(void *instance, unsigned reason, void *reserved) { return 1; }

void Sleep(unsigned milliseconds) { usleep(milliseconds * 1000u); }

int InterlockedExchange(int *target, int value) { return __atomic_exchange_n(target, value, __ATOMIC_SEQ_CST); }

/* new and delete: page-sized blocks mapped between 256 MB and 2 GB, their size 16 bytes before. */
#define LOW_BASE 0x10000000u
#define LOW_TOP 0x80000000u
static pthread_mutex_t heap_lock = PTHREAD_MUTEX_INITIALIZER;
static uintptr_t heap_next = LOW_BASE;

void *new(unsigned size)
{
    size_t page = (size_t)sysconf(_SC_PAGESIZE), total = ((size_t)size + 16 + page - 1) / page * page;
    char *block = NULL;
    if (total > LOW_TOP - LOW_BASE) return NULL;
    pthread_mutex_lock(&heap_lock);
    for (uintptr_t tried = 0; !block && tried < LOW_TOP - LOW_BASE; tried += page) {
        if (heap_next + total > LOW_TOP) heap_next = LOW_BASE;
        void *p = mmap((void *)heap_next, total, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
        if (p == (void *)heap_next) block = p;
        else if (p != MAP_FAILED) munmap(p, total);
        heap_next += block ? total : page;
    }
    pthread_mutex_unlock(&heap_lock);
    if (!block) return NULL;
    *(size_t *)block = total;
    return block + 16;
}

void delete(void *pointer)
{
    if (pointer) munmap((char *)pointer - 16, *(size_t *)((char *)pointer - 16));
}

/* The std lock: one recursive lock a kind; the storage remembers its kind. */
static pthread_mutex_t locks[8] = {
    PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP, PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP,
    PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP, PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP,
    PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP, PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP,
    PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP, PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP};

int *LockitCreate(int *lockit, int kind)
{
    *lockit = kind;
    pthread_mutex_lock(&locks[kind]);
    return lockit;
}

void LockitDestroy(int *lockit) { pthread_mutex_unlock(&locks[*lockit]); }

/* LoadLibraryA and FreeLibrary over dlopen: handle n is libraries[n - 1]. */
static void *libraries[256];

void *LoadLibraryA(const char *fileName)
{
    void *library = dlopen(fileName, RTLD_NOW);
    for (uintptr_t n = 1; library && n <= 256; n++)
        if (__sync_bool_compare_and_swap(&libraries[n - 1], NULL, library)) return (void *)n;
    if (library) dlclose(library);
    return NULL;
}

int FreeLibrary(void *module)
{
    uintptr_t n = (uintptr_t)module;
    void *library = n >= 1 && n <= 256 ? __atomic_exchange_n(&libraries[n - 1], NULL, __ATOMIC_SEQ_CST) : NULL;
    return library && dlclose(library) == 0;
}

/* The registry: a text file of [HKEY_LOCAL_MACHINE\Key\Path] lines, each followed by its values
 * as name=text (@ names the default value). A key handle is its full path, or HKEY_LOCAL_MACHINE. */
#define HKEY_LOCAL_MACHINE ((void *)(intptr_t)(int32_t)0x80000002)
enum { ERROR_SUCCESS = 0, ERROR_FILE_NOT_FOUND = 2, ERROR_MORE_DATA = 234, REG_SZ = 1 };

static const char *key_path(void *key) { return key == HKEY_LOCAL_MACHINE ? "HKEY_LOCAL_MACHINE" : key; }

/* Finds the key, and the value if name is not NULL; copies the value's text into text. */
static int registry_find(const char *path, const char *name, char *text, size_t size)
{
    const char *file = getenv("WINSTUB_REGISTRY");
    FILE *registry = file ? fopen(file, "r") : NULL;
    char line[1024];
    int in_key = 0, found = 0;
    while (registry && !found && fgets(line, sizeof line, registry)) {
        line[strcspn(line, "\r\n")] = 0;
        char *equals = strchr(line, '=');
        if (line[0] == '[') {
            in_key = strlen(line) == strlen(path) + 2 && strncasecmp(line + 1, path, strlen(path)) == 0 && line[strlen(line) - 1] == ']';
            found = in_key && !name;
        } else if (in_key && name && equals) {
            *equals = 0;
            found = strcasecmp(line, *name ? name : "@") == 0;
            if (found) snprintf(text, size, "%s", equals + 1);
        }
    }
    if (registry) fclose(registry);
    return found;
}

int RegOpenKeyExA(void *key, const char *subKey, unsigned options, unsigned access, void **result)
{
    char path[1024];
    snprintf(path, sizeof path, "%s\\%s", key_path(key), subKey);
    if (!registry_find(path, NULL, NULL, 0)) return ERROR_FILE_NOT_FOUND;
    *result = strdup(path);
    return ERROR_SUCCESS;
}

int RegQueryValueExA(void *key, const char *valueName, unsigned *reserved, unsigned *type, unsigned char *data, unsigned *dataSize)
{
    char text[1024];
    if (!registry_find(key_path(key), valueName ? valueName : "", text, sizeof text)) return ERROR_FILE_NOT_FOUND;
    unsigned needed = (unsigned)strlen(text) + 1, room = dataSize ? *dataSize : 0;
    if (type) *type = REG_SZ;
    if (dataSize) *dataSize = needed;
    if (!data) return ERROR_SUCCESS;
    if (room < needed) return ERROR_MORE_DATA;
    memcpy(data, text, needed);
    return ERROR_SUCCESS;
}

int RegCloseKey(void *key)
{
    if (key != HKEY_LOCAL_MACHINE) free(key);
    return ERROR_SUCCESS;
}
