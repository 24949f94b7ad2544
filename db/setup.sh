#!/usr/bin/env bash
# Sets up the HDT data store: MariaDB + unixODBC + MariaDB Connector/ODBC, database HDT
# (db/schema.sql + db/seed.sql, dropped and reloaded on every run), user HDTUser, and the
# ODBC DSNs HDT32DataStore and HDTDataStore in /etc/odbc.ini.
# Run as root on Debian (no systemd needed). Re-runnable.
set -euo pipefail

DB_NAME="${HDT_DB_NAME:-HDT}"
DB_USER="HDTUser"
# The two password texts the code passes (DataStore.cs / DCTInit.cs and FrmPossumSelect.cs).
PW_MAIN='<password>'
PW_POSSUM='YOUR_PASSWORD'
HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
ODBC_INI=/etc/odbc.ini
ODBCINST_INI=/etc/odbcinst.ini

log() { echo "[db/setup] $*"; }
die() { echo "[db/setup] ERROR: $*" >&2; exit 1; }

[ "$(id -u)" -eq 0 ] || die "run as root"

# ---------------------------------------------------------------- packages
have_pkgs() {
    command -v mariadb >/dev/null 2>&1 || return 1
    command -v mariadb-admin >/dev/null 2>&1 || return 1
    { command -v mariadbd || command -v mysqld || [ -x /usr/sbin/mariadbd ] || [ -x /usr/sbin/mysqld ]; } >/dev/null 2>&1 || return 1
    command -v isql >/dev/null 2>&1 || return 1
    command -v odbcinst >/dev/null 2>&1 || return 1
    dpkg -s odbc-mariadb >/dev/null 2>&1 || return 1
}
if ! have_pkgs; then
    log "installing mariadb-server unixodbc odbc-mariadb"
    export DEBIAN_FRONTEND=noninteractive
    apt-get -o DPkg::Lock::Timeout=900 update -qq
    apt-get -o DPkg::Lock::Timeout=900 install -y -qq mariadb-server unixodbc odbc-mariadb >/dev/null
    have_pkgs || die "packages still missing after apt-get install"
fi
# odbc-mariadb registers "MariaDB Unicode" on install; redo it if the entry went missing.
if ! odbcinst -q -d -n "MariaDB Unicode" >/dev/null 2>&1 && ! grep -q libmaodbc "$ODBCINST_INI" 2>/dev/null; then
    odbcinst -i -d -f /usr/share/odbc-mariadb/odbcinst.ini.template >/dev/null
fi

# ---------------------------------------------------------------- server
SQL=(mariadb --protocol=socket -uroot)
server_up() { mariadb-admin --protocol=socket -uroot ping >/dev/null 2>&1; }

wait_up() {  # wait_up SECONDS
    for _ in $(seq 1 "$1"); do
        server_up && return 0
        sleep 1
    done
    server_up
}
# A server process that is alive (not a zombie) but not answering yet: give it time.
if ! server_up && ps -C mariadbd,mysqld -o stat= 2>/dev/null | grep -qv '^Z'; then
    log "waiting for the running MariaDB server"
    wait_up 60 || true
fi
if ! server_up; then
    log "starting MariaDB"
    # Nothing answers: a pid file or socket left by a killed server is stale.
    rm -f /run/mysqld/mysqld.pid /run/mysqld/mysqld.sock
    install -d -o mysql -g mysql -m 0755 /run/mysqld
    if [ ! -d /var/lib/mysql/mysql ]; then
        mariadb-install-db --user=mysql --datadir=/var/lib/mysql >/dev/null
    fi
    SAFE="$(command -v mariadbd-safe || command -v mysqld_safe || true)"
    [ -n "$SAFE" ] || die "no mariadbd-safe / mysqld_safe"
    # Detached from this shell so it outlives the script.
    setsid "$SAFE" --user=mysql </dev/null >/tmp/hdt-mariadb.log 2>&1 &
    wait_up 60 || die "MariaDB did not answer within 60 s (see /tmp/hdt-mariadb.log)"
fi
SOCKET="$("${SQL[@]}" -N -B -e 'SELECT @@socket')"
log "MariaDB is up (socket $SOCKET)"

# ---------------------------------------------------------------- database
log "recreating database $DB_NAME"
"${SQL[@]}" -e "DROP DATABASE IF EXISTS \`$DB_NAME\`; CREATE DATABASE \`$DB_NAME\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;"
"${SQL[@]}" "$DB_NAME" < "$HERE/schema.sql"
"${SQL[@]}" "$DB_NAME" < "$HERE/seed.sql"

# ---------------------------------------------------------------- user
# One account accepts both password texts: mysql_native_password for the first,
# ed25519 for the second (MariaDB tries the listed methods in turn).
if [ "$("${SQL[@]}" -N -B -e "SELECT COUNT(*) FROM information_schema.PLUGINS WHERE PLUGIN_NAME='ed25519'")" = 0 ]; then
    "${SQL[@]}" -e "INSTALL SONAME 'auth_ed25519'"
fi
for host in localhost 127.0.0.1; do
    "${SQL[@]}" <<EOF
CREATE OR REPLACE USER '$DB_USER'@'$host'
    IDENTIFIED VIA mysql_native_password USING PASSWORD('$PW_MAIN')
                OR ed25519 USING PASSWORD('$PW_POSSUM');
GRANT SELECT ON \`$DB_NAME\`.* TO '$DB_USER'@'$host';
EOF
done
"${SQL[@]}" -e "FLUSH PRIVILEGES"

# ---------------------------------------------------------------- ODBC DSNs
DRIVER="MariaDB Unicode"
if ! grep -q "^\[$DRIVER\]" "$ODBCINST_INI" 2>/dev/null; then
    # Fall back to whatever section registers the MariaDB connector.
    DRIVER="$(awk '/^\[/{s=substr($0,2,length($0)-2)} /libmaodbc/{print s; exit}' "$ODBCINST_INI")"
    [ -n "$DRIVER" ] || die "MariaDB ODBC driver not registered in $ODBCINST_INI"
fi

tmp="$(mktemp)"
if [ -f "$ODBC_INI" ]; then
    # Drop any earlier copies of our two sections, keep everything else.
    awk '
        /^[ \t]*\[/ { name=$0; gsub(/^[ \t]*\[|\][ \t]*$/, "", name);
                      skip = (name == "HDT32DataStore" || name == "HDTDataStore") }
        !skip { print }
    ' "$ODBC_INI" > "$tmp"
fi
# Keep a blank line between the sections that were there and ours.
if [ -s "$tmp" ] && [ -n "$(tail -n 1 "$tmp")" ]; then echo >> "$tmp"; fi
for dsn in HDT32DataStore HDTDataStore; do
    cat >> "$tmp" <<EOF
[$dsn]
Description = HDT data store (MariaDB)
Driver      = $DRIVER
Server      = localhost
Database    = $DB_NAME
Socket      = $SOCKET

EOF
done
install -m 0644 "$tmp" "$ODBC_INI"
rm -f "$tmp"
log "DSNs HDT32DataStore, HDTDataStore -> $DB_NAME via '$DRIVER'"

# ---------------------------------------------------------------- check
n="$("${SQL[@]}" -N -B "$DB_NAME" -e 'SELECT COUNT(*) FROM RegisterRec')"
log "done: $n registers in $DB_NAME"
