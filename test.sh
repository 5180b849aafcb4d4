#!/bin/sh
# Builds the library, the stand-ins, the host, the example and the tests, then runs the tests
# under Xvfb (-noreset: a server that resets between X connections can refuse Mono's under load).
set -e
cd "$(dirname "$0")"
dotnet build PowerDesk.slnx -c Release -nologo -v q
OUT="$PWD/tests/bin/Release/net48"
. ./stubs/machine.sh
xvfb-run -a -s "-screen 0 2560x1024x24 -noreset" mono --debug "$OUT/xunit.console.exe" "$OUT/PowerDesk.Tests.dll" -noappdomain -parallel none "$@"
