/*
 * Stand-in for the Windows kernel32.dll calls in Pwmgr's static constructor
 * (003_ObroRiaEncryption/src/Pwmgr.cs), written from those callers so the type initialises on
 * Linux unchanged: there are no Windows DLL folders to load from, so LoadLibrary finds nothing
 * (the runtime's own DllImport probing loads pwmgr.dll.so) and SetDllDirectory succeeds without
 * doing anything. Built by stubs/build.sh as kernel32.dll.so and libKernel32.dll.so,
 * names that DllImport("kernel32.dll") and DllImport("Kernel32.dll") look for on Linux.
 */
#define EXPORT __attribute__((visibility("default")))

EXPORT void *LoadLibrary(const char *path) { (void)path; return 0; }

EXPORT int SetDllDirectory(const char *path) { (void)path; return 1; }
