#!/usr/bin/env bash
# Installs what this machine lacks to build and test IxlaVo: the real Mono.Data.Sqlite assembly (Debian), SQLite and fonts.
set -euo pipefail
cd "$(dirname "$0")"
need=()
[ -f /usr/lib/mono/4.5/Mono.Data.Sqlite.dll ] || need+=(libmono-sqlite4.0-cil)
dpkg -s libsqlite3-0 >/dev/null 2>&1 || need+=(libsqlite3-0)
# TrueType fonts for the PDFs the document stand-ins write.
dpkg -s fonts-dejavu-core >/dev/null 2>&1 || need+=(fonts-dejavu-core)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends "${need[@]}"
fi
# Azurite, the Azure Blob Storage emulator the tests point the app's storage at (npm).
[ -x stubs/Azurite/node_modules/.bin/azurite-blob ] || (cd stubs/Azurite && npm ci --no-audit --no-fund)
