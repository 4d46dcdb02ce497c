#!/usr/bin/env bash
# Prepares a run of the cloud stand-ins (stubs/cloud): points the host names the programs name at 127.0.0.1
# (/etc/hosts), makes a self-signed certificate for the HTTPS hosts and makes Mono trust it (cert-sync --user,
# Mono's own trust store of the user who runs the programs). Usage: stubs/cloud/setup.sh [state folder]
set -euo pipefail
state="${1:-/tmp/pelvirio-cloud}"
hosts="relay.example s1.pelvirio.example portal.example maps.googleapis.com api.forecast.io"
mkdir -p "$state"
grep -q "^127.0.0.1 $hosts\$" /etc/hosts || echo "127.0.0.1 $hosts" >> /etc/hosts
if [ ! -f "$state/portal.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=portal.example" \
    -addext "subjectAltName=DNS:portal.example,DNS:maps.googleapis.com,DNS:api.forecast.io" \
    -addext "basicConstraints=critical,CA:TRUE" \
    -keyout "$state/portal.key" -out "$state/portal.crt" 2>/dev/null
fi
cert-sync --quiet --user "$state/portal.crt"
