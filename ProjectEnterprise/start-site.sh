#!/bin/bash
# Starts the imaging service stand-in, the site in fastcgi-mono-server4 and nginx in front of it;
# the site answers at http://127.0.0.1:8080/ and Ctrl+C stops all three. Build first: dotnet build.
cd "$(dirname "$0")/.."
site="$PWD/ProjectEnterprise"
mkdir -p "$site/src/Documents" "$site/src/Temp" "$site/src/Markups"
trap 'kill $(jobs -p) 2>/dev/null' EXIT

mono stubs/ImagingService/bin/Debug/net48/ImagingService.exe &
fastcgi-mono-server4 /applications=/:"$site/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$site/" -c "$site/nginx.conf" -g "daemon off;"
