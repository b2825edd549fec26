#!/usr/bin/env bash
# Makes PostgreSQL and the SQL Server stand-in (stubs/SqlServer, not SQL Server) ready on loopback and
# leaves them running: the login and databases of src/HXErp.ini and the App.configs, master with
# src/HDSystem_DataBases.sql. A second run finds both running and leaves them as they are.
set -euo pipefail
cd "$(dirname "$0")/.."
PGDATA=/var/tmp/sqlhelper-pg
PGPORT=5433
PORT=1433

if ! ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
if [ ! -f "$PGDATA/PG_VERSION" ]; then
    mkdir -p "$PGDATA" && chown postgres "$PGDATA"
    runuser -u postgres -- "$PGBIN/initdb" -D "$PGDATA" -A trust --auth-host=scram-sha-256 >/dev/null
fi
# Ask the server itself: one that was killed leaves its lock files behind, and while its PID is
# unreaped or taken by another process, pg_ctl status and the server's own lock check call it running.
if ! "$PGBIN/pg_isready" -q -h 127.0.0.1 -p $PGPORT; then
    rm -f "$PGDATA/postmaster.pid" "$PGDATA/.s.PGSQL.$PGPORT.lock"
    runuser -u postgres -- "$PGBIN/pg_ctl" -D "$PGDATA" -l "$PGDATA/log" -w \
        -o "-p $PGPORT -c listen_addresses=127.0.0.1 -k $PGDATA" start >/dev/null
fi

ini() { sed -n "/^\[Erp\]/,/^\[/s/^$1=//p" src/HXErp.ini | tr -d '\r'; }
LOGIN=$(ini UserName)
psql() { runuser -u postgres -- "$PGBIN/psql" -h "$PGDATA" -p $PGPORT -v ON_ERROR_STOP=1 -qtA -v login="$LOGIN" "$@"; }
psql -d template1 -c "CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS 'SELECT localtimestamp'"
psql -d postgres -v password="$(ini PassWord)" <<'SQL'
SELECT format('CREATE ROLE %I LOGIN PASSWORD %L', :'login', :'password')
WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = :'login') \gexec
SQL
for DB in master $(grep -ohiE 'database=\w+' src/HXErp.ini tests/App.config example/App.config 2>/dev/null | cut -d= -f2 | sort -u); do
    psql -d postgres -v db="$DB" <<'SQL'
SELECT format('CREATE DATABASE %I OWNER %I', :'db', :'login')
WHERE NOT EXISTS (SELECT 1 FROM pg_database WHERE datname = :'db') \gexec
SQL
done
if [ -z "$(psql -d master -c "SELECT to_regclass('hdsystem_databases')")" ]; then
    psql -d master -U "$LOGIN" -f src/HDSystem_DataBases.sql
fi

up() { (exec 3<>/dev/tcp/127.0.0.1/$PORT) 2>/dev/null; }
if ! up; then
    dotnet build stubs/SqlServer -c Release -v q --nologo >/dev/null
    nohup dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll 127.0.0.1 $PORT "Host=127.0.0.1;Port=$PGPORT" \
        >/var/tmp/sqlhelper-standin.log 2>&1 &
    for i in $(seq 60); do up && exit 0; sleep 0.5; done
    echo "the SQL Server stand-in did not start: see /var/tmp/sqlhelper-standin.log" >&2
    exit 1
fi
