#!/bin/sh
# Builds the C stand-ins for the Windows DLLs WindAlarm calls (user32, winmm, mapi32)
# into lib<name>.so in the folder given as $1 (default stubs/bin in the repo).
# Use with: LD_LIBRARY_PATH=<that folder> mono WindAlarm.exe
set -e
case "${1:-}" in
    "") OUT= ;;
    /*) OUT=$1 ;;
    *)  OUT=$(pwd)/$1 ;;
esac
cd "$(dirname "$0")/.."
OUT=${OUT:-stubs/bin}
mkdir -p "$OUT"
for name in user32 winmm mapi32; do
    gcc -shared -fPIC -O2 -o "$OUT/lib$name.so" "stubs/$name.c"
done
echo "built $OUT/lib{user32,winmm,mapi32}.so"
