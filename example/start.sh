#!/bin/sh
# Builds the example site into example/bin and serves it through fastcgi-mono-server4 (127.0.0.1:9090)
# behind nginx (127.0.0.1:8080) until Ctrl-C, which stops both.
set -e
cd "$(dirname "$0")"
dotnet build BrariRen.Web.Localization.Example.csproj
run=$(mktemp -d)
fastcgi-mono-server4 /applications=/:"$PWD"/ /socket=tcp:127.0.0.1:9090 &
fastcgi=$!
nginx -p "$PWD"/ -c nginx.conf -g "pid $run/nginx.pid;" &
nginx=$!
trap 'kill $fastcgi $nginx 2>/dev/null || true; wait; rm -rf "$run"' INT TERM
echo "Serving http://127.0.0.1:8080/Default.aspx (Ctrl-C stops)"
wait
