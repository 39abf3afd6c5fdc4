#!/usr/bin/env bash
# Builds MiveLor and the portal stand-in, then serves the API on http://127.0.0.1:8080/ through
# Mono's FastCGI server behind nginx, until Ctrl-C stops them all.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/src/MiveLor.csproj"
dotnet build "$here/stubs/Portal/Portal.csproj"
run=$(mktemp -d)
sed "s|@SRC@|$here/src|" "$here/nginx.conf" > "$run/nginx.conf"
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
# LogFile makes its log folder in the working directory: keep it out of src/.
cd "$here"
mono "$here/stubs/Portal/bin/Debug/net48/Portal.exe" &
fastcgi-mono-server4 /applications=/:"$here/src/" /socket=tcp:127.0.0.1:9000 &
nginx -p "$run" -c "$run/nginx.conf" -e stderr &
wait
