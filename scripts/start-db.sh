#!/usr/bin/env bash
# Starts a throwaway PostgreSQL 15 on 127.0.0.1:55432 with the database "bundles" and src/schema.sql,
# unless one already answers there.
set -e
BIN=/usr/lib/postgresql/15/bin PORT=55432 DIR=/tmp/bundles-pg
[ -x $BIN/postgres ] || { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql-15; }
$BIN/pg_isready -q -h 127.0.0.1 -p $PORT && exit 0
rm -rf $DIR && mkdir -p $DIR && chown postgres $DIR
runuser -u postgres -- $BIN/initdb -D $DIR/data -A trust -U postgres >/dev/null
runuser -u postgres -- $BIN/pg_ctl -D $DIR/data -l $DIR/log -o "-h 127.0.0.1 -p $PORT -k $DIR" -w start
$BIN/psql -q -h 127.0.0.1 -p $PORT -U postgres -c 'CREATE DATABASE bundles'
$BIN/psql -q -h 127.0.0.1 -p $PORT -U postgres -d bundles -f "$(dirname "$0")/../src/schema.sql"
