#!/usr/bin/env bash
# Installs what is missing, builds the site, starts PostgreSQL with the schema, Mono's FastCGI
# server and nginx, and serves the site on http://127.0.0.1:8080/.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"

need=""
command -v mcs >/dev/null || need="$need mono-devel"
command -v fastcgi-mono-server4 >/dev/null || need="$need mono-fastcgi-server4"
command -v nginx >/dev/null || need="$need nginx-light"
[ -x /usr/lib/postgresql/15/bin/postgres ] || need="$need postgresql-15"
if [ -n "$need" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q --no-install-recommends $need
fi

dotnet build -nologo -v q "$root/ConsolidateBill.csproj"

[ -d /etc/postgresql/15/main ] || pg_createcluster 15 main
pg_ctlcluster 15 main start 2>/dev/null || pg_ctlcluster 15 main status >/dev/null
su postgres -c "psql -qtA" <<'SQL'
select 'create role opbill login password ''opbill''' where not exists (select 1 from pg_roles where rolname = 'opbill')\gexec
select 'create database opbill owner opbill' where not exists (select 1 from pg_database where datname = 'opbill')\gexec
SQL
PGPASSWORD=opbill PGOPTIONS="-c client_min_messages=warning" psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U opbill opbill -f sql/schema.sql

pkill -f "fastcgi-mono-server4.exe" || true
nginx -p "$root/" -c nginx.conf -s stop 2>/dev/null || true
sleep 1
nohup fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:9000 >/tmp/opbill-mono.log 2>&1 &
nginx -p "$root/" -c nginx.conf
for i in $(seq 60); do
  curl -sf -o /dev/null http://127.0.0.1:8080/stubs/signin.aspx && { echo "serving http://127.0.0.1:8080/stubs/signin.aspx"; exit 0; }
  sleep 2
done
echo "the site did not answer; see /tmp/opbill-mono.log" >&2
exit 1
