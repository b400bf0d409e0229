#!/usr/bin/env bash
# Starts the program as a device does: Azurite (blob storage, from npm), the replacement server and the
# launcher with TraceApp.Droid pointed at that server. The app data folder is $HOME/Documents (run with
# HOME=<folder> for another); arguments go to the launcher (--data <uri>, --exit-after <seconds>).
set -euo pipefail
cd "$(dirname "$0")"
command -v azurite-blob >/dev/null || npm install -g azurite
mkdir -p "$HOME/Documents/.azurite"
dotnet build 011_TraceAppDroid/TraceApp.Droid.csproj -nologo -v q
dotnet build stubs/AndroidHost/AndroidHost.csproj -nologo -v q
dotnet build stubs/TraceServer/TraceServer.csproj -nologo -v q
trap 'kill $(jobs -p) 2>/dev/null' EXIT
azurite-blob --silent --location "$HOME/Documents/.azurite" --blobHost 127.0.0.1 --blobPort 10000 &
dotnet run --no-build --project stubs/TraceServer -- --urls http://127.0.0.1:5080 >/dev/null &
until curl -s -o /dev/null http://127.0.0.1:5080/api/v1; do sleep 0.5; done
TRACEAPP_OAUTH_HOST=http://127.0.0.1:5080 dotnet run --no-build --project stubs/AndroidHost -- \
    "$PWD/011_TraceAppDroid/bin/Debug/net10.0/TraceApp.Droid.dll" "$@"
