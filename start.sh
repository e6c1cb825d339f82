#!/bin/sh
# Starts WindAlarm under Mono with the stand-ins of stubs/: builds the program and the native
# stand-ins, serves stubs/noaa on 127.0.0.1 as NOAA's report server, points the program's
# NoaaMetarUrl setting at it, and runs WindAlarm.exe with the arguments given (e.g. -lang=de).
# The server lives as long as a WindAlarm.exe of the output folder runs, restarts included.
set -e
cd "$(dirname "$0")"
ROOT=$(pwd)
PORT=${NOAA_PORT:-8731}
dotnet build src/WindAlarm.csproj -nologo -v q
sh stubs/build.sh
OUT=$ROOT/src/bin/Debug/net48
sed -i "s|key=\"NoaaMetarUrl\" value=\"[^\"]*\"|key=\"NoaaMetarUrl\" value=\"http://127.0.0.1:$PORT/\"|" "$OUT/WindAlarm.exe.config"
python3 -m http.server --bind 127.0.0.1 "$PORT" --directory stubs/noaa >/dev/null 2>&1 &
NOAA=$!
trap 'kill $NOAA 2>/dev/null' EXIT
cd "$OUT"
MONO_IOMAP=all LD_LIBRARY_PATH="$ROOT/stubs/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" PATH="$ROOT/stubs:$PATH" mono WindAlarm.exe "$@"
while pgrep -f "$OUT/WindAlarm.exe" >/dev/null; do sleep 5; done
