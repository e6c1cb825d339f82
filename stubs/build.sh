#!/bin/sh
# Builds the C stand-ins for the Windows DLLs WindAlarm calls (user32, winmm, mapi32)
# into stubs/bin/lib<name>.so.
# Use with: LD_LIBRARY_PATH=stubs/bin mono WindAlarm.exe
set -e
cd "$(dirname "$0")/.."
mkdir -p stubs/bin
for name in user32 winmm mapi32; do
    gcc -shared -fPIC -O2 -o "stubs/bin/lib$name.so" "stubs/$name.c"
done
echo "built stubs/bin/lib{user32,winmm,mapi32}.so"
