#!/usr/bin/env bash
# Builds the solution (the native stand-ins included), starts the licence/update stand-in on
# loopback, and starts the program pointed at it, on the current DISPLAY.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build GTA5ModInstaller.sln -nologo -v quiet
PORT="${GTA5MI_SERVERS_PORT:-5199}"
dotnet stubs/Servers/bin/Debug/net10.0/Servers.dll "$PORT" ${GTA5MI_RELEASE_DIR:+"$GTA5MI_RELEASE_DIR"} &
SERVER=$!
trap 'kill "$SERVER" 2>/dev/null || true' EXIT
export GTA5MI_LICENSE_URL="http://127.0.0.1:$PORT/" GTA5MI_UPDATE_URL="http://127.0.0.1:$PORT"
src/bin/Debug/net10.0/GTA5ModInstaller "$@"
