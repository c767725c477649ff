#!/usr/bin/env bash
# Starts the web API stand-in in the background, its output kept in cqwebapi.log in the temp
# folder, and the app on the console host, which reads commands from standard input.
set -e
cd "$(dirname "$0")"
log="${TMPDIR:-/tmp}/cqwebapi.log"
dotnet build CQDelivery.slnx -nologo -v q > "$log" 2>&1 || { cat "$log"; exit 1; }
dotnet stubs/CQWebAPI/bin/Debug/net10.0/CQWebAPI.dll < /dev/null > "$log" 2>&1 &
server=$!
trap 'kill $server' EXIT
until grep -q "Now listening" "$log"; do
    kill -0 $server 2> /dev/null || { cat "$log"; exit 1; }
    sleep 0.2
done
dotnet stubs/CQDelivery.Host/bin/Debug/net10.0/CQDelivery.Host.dll
