#!/usr/bin/env bash
# Builds every part into bin/ and runs all the tests. Starts the local MariaDB (stubs/mysql-server.sh)
# and an Xvfb on $DISPLAY (default :99) when they are not running.
set -eu
cd "$(dirname "$0")"
bash stubs/mysql-server.sh
export DISPLAY="${DISPLAY:-:99}"
if ! xdotool getdisplaygeometry >/dev/null 2>&1; then
    Xvfb "$DISPLAY" -screen 0 1024x768x24 -noreset >/dev/null 2>&1 &
    for i in $(seq 50); do xdotool getdisplaygeometry >/dev/null 2>&1 && break; sleep 0.2; done
fi
export MONO_IOMAP=all
dotnet build Security.sln
dotnet test tests/Security.Tests.csproj --no-build
