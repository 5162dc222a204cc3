#!/usr/bin/env bash
# Builds src/, starts the program with start.sh, waits until it answers, runs the tests against
# it, stops it, and exits with the tests' exit code.
set -u
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/src" || exit 1
mkdir -p "$here/.run"
"$here/start.sh" > "$here/.run/start.log" 2>&1 &
pid=$!
for _ in $(seq 90); do
    curl -sf -X POST -H 'Content-Type: application/json' -d '{"imei":"1"}' "http://127.0.0.1:${PORT:-8080}/Common/ValidateIMEI" > /dev/null && break
    sleep 2
done
dotnet test "$here/tests"
rc=$?
kill "$pid"
wait "$pid"
exit $rc
