/* Stand-in for Windows' kernel32: the three functions that WIN.LoadProcAddr calls, over dlopen.
   A module handle is dlopen's own pointer, as Windows' is the module's address. */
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

static int known(void *module) {
	for (int i = 0; i < count; i++)
		if (modules[i] == module)
			return 1;
	return 0;
}

void *GetModuleHandle(const char *name) {
	for (int i = 0; i < count; i++)
		if (strcasecmp(names[i], file_name(name)) == 0)
			return modules[i];
	return NULL;
}

void *LoadLibrary(const char *path) {
	void *module = dlopen(path, RTLD_NOW);
	if (!module)
		return NULL;
	if (known(module))
		return module;
	if (count == MAX_MODULES)
		return NULL;
	modules[count] = module;
	names[count] = strdup(file_name(path));
	count++;
	return module;
}

/* A handle that no LoadLibrary gave is refused, as Windows refuses one that names no module */
void *GetProcAddress(void *module, const char *name) {
	return known(module) ? dlsym(module, name) : NULL;
}
