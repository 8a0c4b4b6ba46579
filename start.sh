#!/usr/bin/env bash
# Starts the server stand-in, then the example on an activity of the app, and stops the server after.
#   ./start.sh ACTIVITY [Extra=value ...] [--pref key=value] [--network online|connecting|offline] [--runtime-auth header]
# The server works on a copy of stubs/server/data in .run/server; the device keeps its data in .run/device.
set -e
cd "$(dirname "$0")"
dotnet build stubs/server/Server.csproj -nologo -v q >/dev/null
dotnet build example/Example.csproj -nologo -v q >/dev/null
mkdir -p .run
[ -d .run/server ] || cp -r stubs/server/data .run/server
port=$(sed -n 's|.*"ServerAddress": "http://localhost:\([0-9]*\)/".*|\1|p' src/Assets/settings.json)
dotnet stubs/server/bin/Debug/net10.0/Server.dll .run/server "$port" > .run/server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null && break; sleep 0.1; done
dotnet example/bin/Debug/net10.0/Example.dll "$@"
