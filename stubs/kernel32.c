/* Stand-in for Windows' kernel32: the three functions that WIN.LoadProcAddr calls, over dlopen.
   Module handles are small ints of its own that stand for dlopen's pointers. */
#include <dlfcn.h>
#include <string.h>
#include <strings.h>

#define MAX_MODULES 64

static void *modules[MAX_MODULES];
static char *names[MAX_MODULES];
static int count;

static const char *file_name(const char *path) {
	const char *slash = strrchr(path, '/');
	return slash ? slash + 1 : path;
}

int GetModuleHandle(const char *name) {
	for (int i = 0; i < count; i++)
		if (strcasecmp(names[i], file_name(name)) == 0)
			return i + 1;
	return 0;
}

int LoadLibrary(const char *path) {
	void *module = dlopen(path, RTLD_NOW);
	if (!module)
		return 0;
	for (int i = 0; i < count; i++)
		if (modules[i] == module)
			return i + 1;
	if (count == MAX_MODULES)
		return 0;
	modules[count] = module;
	names[count] = strdup(file_name(path));
	return ++count;
}

void *GetProcAddress(int module, const char *name) {
	return module > 0 && module <= count ? dlsym(modules[module - 1], name) : NULL;
}
