#!/bin/sh
# Builds and runs the README's example under Xvfb against the stand-ins.
set -e
cd "$(dirname "$0")"
dotnet build example/Example.csproj -c Release -nologo -v q
OUT="$PWD/example/bin/Release/net48"
. ./stubs/machine.sh
xvfb-run -a -s "-screen 0 2560x1024x24 -noreset" mono "$OUT/Example.exe"
