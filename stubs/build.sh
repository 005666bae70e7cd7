#!/usr/bin/env bash
# Builds the native stand-ins (stubs/pwmgr, stubs/kernel32) into stubs/out/ under the file names
# that .NET's DllImport probes on Linux: "pwmgr.dll" -> pwmgr.dll.so, "kernel32.dll" ->
# kernel32.dll.so, "Kernel32.dll" -> libKernel32.dll.so (its second probe; MSBuild copies files
# whose names differ only in case as one). Needs gcc, libsodium-dev and libssl-dev.
set -e
cd "$(dirname "$0")"
mkdir -p out
CFLAGS="-std=gnu11 -O2 -Wall -shared -fPIC -fvisibility=hidden"
gcc $CFLAGS -o out/pwmgr.dll.so pwmgr/pwmgr.c -lsodium -lcrypto -lm -pthread
gcc $CFLAGS -o out/kernel32.dll.so kernel32/kernel32.c
cp out/kernel32.dll.so out/libKernel32.dll.so
