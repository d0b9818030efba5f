#!/bin/bash
# Builds the site and serves it on http://127.0.0.1:${PORT:-8080}/ until Ctrl-C.
set -eu
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-$((PORT + 1000))}
dotnet build src/Website.csproj -nologo -v q
DIR=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$DIR"' EXIT
trap 'exit 130' INT TERM
sed -e "s|@PORT@|$PORT|; s|@FCGI_PORT@|$FCGI_PORT|; s|@DIR@|$DIR|g; s|@ROOT@|$PWD/src|" \
    nginx.conf > "$DIR/nginx.conf"
export MONO_IOMAP=all TMPDIR=$DIR  # own ASP.NET compile dir per instance
export MONO_ENV_OPTIONS=--debug  # file:line in stack traces, not the <module id> that request validation refuses in a redirect
fastcgi-mono-server4 /applications=/:"$PWD"/src/ /socket=tcp:127.0.0.1:"$FCGI_PORT" &
nginx -p "$DIR" -c "$DIR/nginx.conf" -e "$DIR/error.log" &
echo "Serving http://127.0.0.1:$PORT/ (Ctrl-C stops)"
wait -n
