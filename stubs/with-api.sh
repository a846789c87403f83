#!/usr/bin/env bash
# Stands in for the app's live servers: builds and starts the stub API (stubs/Api) on 127.0.0.1:443,
# points the app's host names at it, runs the given command, then stops the server.
# Usage: bash stubs/with-api.sh CMD...   (run as root: it binds port 443 and edits /etc/hosts once)
# CMD sees SSL_CERT_FILE and CURL_CA_BUNDLE (stub certificate + the usual CA bundle), SSL_CERT_DIR (empty) and
# TALVIREN_API_LOG (the server's printed lines, e.g. "SMS to 9876543210: <#> 123456 is your ...").
set -u
[ $# -gt 0 ] || { echo "usage: bash stubs/with-api.sh CMD..." >&2; exit 2; }
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export DOTNET_NOLOGO=1 DOTNET_CLI_TELEMETRY_OPTOUT=1

dotnet build "$here/Api/StubApi.csproj" -c Release -nologo -v q -nodeReuse:false -p:UseSharedCompilation=false >&2 \
  || { echo "with-api: build of the stub API failed" >&2; exit 1; }

tmp="$(mktemp -d)"
mkdir "$tmp/certs"
export TALVIREN_API_LOG="$tmp/api.log"
: > "$TALVIREN_API_LOG"
dotnet "$here/Api/bin/Release/net10.0/StubApi.dll" "$tmp/api.pem" >&2 &
pid=$!
trap 'kill "$pid" 2>/dev/null; wait "$pid" 2>/dev/null; rm -rf "$tmp"' EXIT

for _ in $(seq 600); do
  [ -s "$tmp/api.pem" ] && (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null && break
  kill -0 "$pid" 2>/dev/null || { echo "with-api: the stub API exited" >&2; exit 1; }
  sleep 0.1
done
[ -s "$tmp/api.pem" ] || { echo "with-api: the stub API did not start within 60 s" >&2; exit 1; }

for h in api.ixriza.example api.orderhub.example api.ordering.example maps.googleapis.com; do
  awk -v h="$h" '$1 == "127.0.0.1" { for (i = 2; i <= NF; i++) if ($i == h) f = 1 } END { exit !f }' /etc/hosts \
    || echo "127.0.0.1 $h" >> /etc/hosts
done

# The stub's certificate plus the CA bundle in use, so package restores still work inside CMD.
{ cat "$tmp/api.pem"; echo; } > "$tmp/ca.pem"
for f in "${SSL_CERT_FILE:-}" /etc/ssl/certs/ca-certificates.crt; do
  [ -f "$f" ] && { cat "$f" >> "$tmp/ca.pem"; break; }
done
export SSL_CERT_FILE="$tmp/ca.pem" SSL_CERT_DIR="$tmp/certs" CURL_CA_BUNDLE="$tmp/ca.pem"

"$@"
exit $?
