#!/usr/bin/env bash
# Starts the program as a device does: Azurite (blob storage, from npm, in .tools/), the replacement
# server and the launcher with TraceApp.Droid pointed at that server. The app data folder is
# $APP_HOME/Documents (APP_HOME defaults to HOME); arguments go to the launcher (--data <uri>,
# --exit-after <seconds>).
set -euo pipefail
cd "$(dirname "$0")"
app_home="${APP_HOME:-$HOME}"
[ -x .tools/node_modules/.bin/azurite-blob ] || npm install --prefix .tools --no-audit --no-fund azurite@3.37.0
log=$(mktemp)
for project in TraceApp.Droid/TraceApp.Droid stubs/AndroidHost/AndroidHost stubs/TraceServer/TraceServer; do
    dotnet build "$project.csproj" -nologo -v q > "$log" || { grep -E "error|Error" "$log"; exit 1; }
done
mkdir -p "$app_home/Documents" .azurite
trap 'kill $(jobs -p) 2>/dev/null' EXIT
.tools/node_modules/.bin/azurite-blob --silent --skipApiVersionCheck --disableTelemetry --location .azurite --blobHost 127.0.0.1 --blobPort 10000 &
dotnet stubs/TraceServer/bin/Debug/net10.0/TraceServer.dll --urls http://127.0.0.1:5080 >/dev/null &
until curl -s -o /dev/null http://127.0.0.1:5080/api/v1; do sleep 0.5; done
HOME="$app_home" TRACEAPP_OAUTH_HOST=http://127.0.0.1:5080 dotnet stubs/AndroidHost/bin/Debug/net10.0/AndroidHost.dll \
    "$PWD/TraceApp.Droid/bin/Debug/net10.0/TraceApp.Droid.dll" "$@"
