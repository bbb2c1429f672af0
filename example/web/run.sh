#!/usr/bin/env bash
# Builds Tiger.Common into bin/ and serves this site on 127.0.0.1:PORT through nginx and
# fastcgi-mono-server4 (on FASTCGI_PORT, else PORT+1). Stop it with a TERM signal to this script's process id.
# Usage: example/web/run.sh PORT [FASTCGI_PORT]
set -e
web=$(cd "$(dirname "$0")" && pwd)
port=${1:?usage: run.sh PORT}
fastcgi=${2:-$((port + 1))}
tmp=$(mktemp -d)
dotnet build "$web/../../src" -o "$web/bin" >"$tmp/build.log"
sed -e "s|@TMP@|$tmp|g; s|@WEB@|$web|g; s|@PORT@|$port|g; s|@FASTCGI@|$fastcgi|g" "$web/nginx.conf" >"$tmp/nginx.conf"
fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:$fastcgi >"$tmp/fastcgi.log" 2>&1 &
mono_pid=$!
nginx -p "$tmp" -c "$tmp/nginx.conf" &
nginx_pid=$!
trap 'kill $mono_pid $nginx_pid; wait; rm -rf "$tmp"; exit 0' TERM INT
wait
