#!/usr/bin/env bash
# One-time setup for the ODBC tests: installs unixODBC and the SQLite 3 ODBC driver when missing and
# registers the system DSN FenrorelTest on an SQLite file. Safe to run again.
set -euo pipefail
db=/var/tmp/fenrorel-test.sqlite
if ! command -v odbcinst >/dev/null || ! odbcinst -q -d -n SQLite3 >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq unixodbc libsqliteodbc >/dev/null
fi
template=$(mktemp)
printf '[FenrorelTest]\nDriver=SQLite3\nDatabase=%s\n' "$db" > "$template"
odbcinst -u -s -l -n FenrorelTest >/dev/null 2>&1 || true
odbcinst -i -s -l -f "$template" >/dev/null
rm -f "$template"
echo "DSN FenrorelTest -> $db"
