#!/usr/bin/env bash
# Stands in for the platform's SQL Server: installs PostgreSQL 15 where it is missing, starts it, and makes
# the role and database that the stand-in Database's default connection string names. Safe to repeat; run as root.
set -euo pipefail

if ! command -v pg_ctlcluster >/dev/null || ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi

version=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
pg_lsclusters -h | grep -q "^$version main" || pg_createcluster "$version" main
if ! pg_lsclusters -h | grep -q "^$version main .* online"; then
    # A socket lock left by a server this run cannot see, its PID now another process's, would stop the start.
    lock=/var/run/postgresql/.s.PGSQL.$(pg_lsclusters -h | awk -v v="$version" '$1 == v && $2 == "main" { print $3 }').lock
    if [ -f "$lock" ] && ! grep -qaw postgres "/proc/$(head -n 1 "$lock")/cmdline" 2>/dev/null; then rm -f "$lock"; fi
    pg_ctlcluster "$version" main start
fi

psql_admin() { su postgres -c "psql -v ON_ERROR_STOP=1 -tAc \"$1\""; }
[ "$(psql_admin "SELECT 1 FROM pg_roles WHERE rolname = 'norrovia'")" = 1 ] \
    || psql_admin "CREATE ROLE norrovia LOGIN PASSWORD 'norrovia'"
[ "$(psql_admin "SELECT 1 FROM pg_database WHERE datname = 'norrovia'")" = 1 ] \
    || psql_admin "CREATE DATABASE norrovia OWNER norrovia"
