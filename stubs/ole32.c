/* Stand-in for Windows' COM class registry: ole32.dll's CoCreateInstance, built as libole32.so.
 * Mono calls it for Activator.CreateInstance(Type.GetTypeFromCLSID(...)). Nothing managed runs
 * before that, so it starts the managed registry, Stubs.Registry in the Stubs.dll beside this
 * library, through Mono's embedding API, which the mono executable exports. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <string.h>

typedef void *P;
P mono_domain_get(void);
P mono_domain_assembly_open(P domain, const char *name);
P mono_assembly_get_image(P assembly);
P mono_class_from_name(P image, const char *name_space, const char *name);
P mono_class_get_method_from_name(P klass, const char *name, int param_count);
P mono_runtime_invoke(P method, P obj, P *params, P *exc);

int CoCreateInstance(P clsid, P outer, unsigned context, P iid, P *ppv)
{
	static P create;
	if (!create) {
		Dl_info info;
		char path[4096];
		dladdr((P)CoCreateInstance, &info);
		strcpy(path, info.dli_fname);
		strcpy(strrchr(path, '/') ? strrchr(path, '/') + 1 : path, "Stubs.dll");
		P image = mono_assembly_get_image(mono_domain_assembly_open(mono_domain_get(), path));
		create = mono_class_get_method_from_name(mono_class_from_name(image, "Stubs", "Registry"), "Create", 2);
	}
	P exc = 0, params[] = { clsid, &ppv };
	*ppv = 0;
	mono_runtime_invoke(create, 0, params, &exc);
	return exc || !*ppv ? 0x80040154 /* REGDB_E_CLASSNOTREG */ : 0;
}
