#!/bin/bash
# Starts the site on a fresh database at port ${PORT:-8091} and runs tests/ against it.
set -u
cd "$(dirname "$0")"
export PORT=${PORT:-8091} FCGI_PORT=${FCGI_PORT:-$((${PORT:-8091} + 1000))}
URL=http://127.0.0.1:$PORT/
rm -f src/App_Data/BraleRix.sqlite*
setsid ./serve.sh &
PID=$!
stop() { kill -- -$PID 2>/dev/null; sleep 2; kill -9 -- -$PID 2>/dev/null; wait $PID; }
trap stop EXIT
while [ "$(curl -s -m 90 -o /dev/null -w '%{http_code}' "${URL}Accounts/LogOn")" != 200 ]; do
    kill -0 $PID 2>/dev/null || { echo "site failed to start"; exit 1; }
    [ $SECONDS -lt 240 ] || { echo "no answer from ${URL}Accounts/LogOn"; exit 1; }
    sleep 2
done
LOG=$(mktemp)
SITE_URL=$URL dotnet test tests/ -nologo 2>&1 | tee "$LOG"
rc=${PIPESTATUS[0]}
# the closing line in the plain form: "N passed, N failed"
sed -nE 's/.*Failed: +([0-9]+), Passed: +([0-9]+).*/\2 passed, \1 failed/p' "$LOG" | tail -n 1
exit $rc
