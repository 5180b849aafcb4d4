#!/bin/sh
# Builds and starts the host, PowerDesk.exe, under Xvfb against the stand-ins; stop it with Ctrl+C.
set -e
cd "$(dirname "$0")"
dotnet build host/PowerDesk.csproj -c Release -nologo -v q
OUT="$PWD/host/bin/Release/net48"
. ./stubs/machine.sh
# Trace lines (each step of the start) go to the console.
export MONO_TRACE_LISTENER=Console.Out
exec xvfb-run -a -s "-screen 0 2560x1024x24 -noreset" mono "$OUT/PowerDesk.exe" "$@"
