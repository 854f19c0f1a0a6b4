#!/usr/bin/env bash
# Builds the site, serves it with start.sh from an empty database, runs the tests over HTTP, then stops it.
set -eu
cd "$(dirname "$0")"
data=$(mktemp -d)
DATA_DIR=$data ./start.sh > "$data/site.log" 2>&1 &
site=$!
trap 'kill $site 2>/dev/null; wait $site 2>/dev/null; rm -rf "$data"' EXIT
for i in $(seq 1 180); do
  curl -sf -o /dev/null -m 60 http://127.0.0.1:8080/MyInlineCode.aspx && break
  kill -0 $site 2>/dev/null || { cat "$data/site.log"; exit 1; }
  sleep 1
done
dotnet test tests/Tests.csproj -nologo
