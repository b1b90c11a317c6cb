#!/usr/bin/env bash
# Installs Debian's Firebird 3 server where it is missing, sets the SYSDBA password, starts the
# server on 127.0.0.1:3050 and creates a database from the schema.
#   bash tools/firebird.sh [database file]   (default /var/lib/firebird/3.0/data/calsato.fdb)
# An existing database file is dropped and made anew. SYSDBA's password: FIREBIRD_PASSWORD
# (default masterkey).
set -euo pipefail
cd "$(dirname "$0")/.."
db=${1:-/var/lib/firebird/3.0/data/calsato.fdb}
password=${FIREBIRD_PASSWORD:-masterkey}

if ! command -v isql-fb >/dev/null || [ ! -x /usr/sbin/fbguard ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -qq
  apt-get install -y -qq firebird3.0-server firebird3.0-utils >/dev/null
fi

if ! pgrep -x firebird >/dev/null; then
  sed -i 's/^#\?\s*RemoteBindAddress.*/RemoteBindAddress = 127.0.0.1/' /etc/firebird/3.0/firebird.conf
  # Embedded access to the security database needs no password while the server is down.
  echo "create or alter user SYSDBA password '$password' using plugin Srp; commit; exit;" |
    isql-fb -q -user SYSDBA /var/lib/firebird/3.0/system/security3.fdb >/dev/null
  chown -R firebird:firebird /var/lib/firebird/3.0
  mkdir -p /run/firebird3.0 && chown -R firebird:firebird /run/firebird3.0
  runuser -u firebird -- /usr/sbin/fbguard -daemon -forever
  for _ in $(seq 50); do
    (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null && break
    sleep 0.2
  done
fi

rm -f "$db"
{
  echo "create database '127.0.0.1:$db' user 'SYSDBA' password '$password' default character set UTF8;"
  cat Veldetec.Raldezo.ServiceLayer/src/Dal/FireBird/schema.sql
} | isql-fb -q -bail >/dev/null
echo "Firebird: 127.0.0.1:3050, database $db, user SYSDBA"
