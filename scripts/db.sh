#!/usr/bin/env bash
# scripts/db.sh start|stop: MariaDB in a data directory of its own (.run/mariadb, on a unix socket),
# the schema (SpaceBuilder.Common/sql/*.sql, then every other part's sql/, in sorted path order) loaded into a fresh database `dbo`, and
# the SQL Server stand-in (stubs/SqlServer) at the port that web/Config/connectionStrings.config names.
set -euo pipefail
source "$(dirname "$0")/env.sh"
DATA="$RUN/mariadb"
SOCK="$RUN/mariadb.sock"
SQL=(mariadb --no-defaults --user=root --socket="$SOCK" --default-character-set=utf8mb4)
PORT=$(grep -o 'Data Source=[^;"]*' "$ROOT/web/Config/connectionStrings.config" | head -1 | sed 's/.*,//')

stop() {
    for name in sqlserver mariadb; do
        [ -f "$RUN/$name.pid" ] || continue
        pid=$(cat "$RUN/$name.pid")
        kill "$pid" 2>/dev/null || true
        for _ in $(seq 100); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
        rm -f "$RUN/$name.pid"
    done
}

start() {
    stop
    mkdir -p "$RUN"
    # Case-insensitive names and no backslash escapes in literals, as in SQL Server.
    local opts=(--no-defaults --user=root --datadir="$DATA" --lower-case-table-names=1)
    [ -d "$DATA/mysql" ] || mariadb-install-db "${opts[@]}" --auth-root-authentication-method=socket > "$RUN/mariadb-install.log" 2>&1
    mariadbd "${opts[@]}" --socket="$SOCK" --skip-networking --pid-file="$RUN/mariadb.pid" \
        --log-error="$RUN/mariadb.log" --character-set-server=utf8mb4 --collation-server=utf8mb4_unicode_ci \
        --sql-mode=STRICT_TRANS_TABLES,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION,NO_BACKSLASH_ESCAPES > "$RUN/mariadbd.out" 2>&1 &
    for _ in $(seq 150); do "${SQL[@]}" -e 'select 1' > /dev/null 2>&1 && break; sleep 0.2; done
    "${SQL[@]}" -e 'drop database if exists dbo; create database dbo'
    shopt -s nullglob
    # SpaceBuilder.Common's schema first: the framework's tables, which the other parts' files refer to.
    for f in "$ROOT"/SpaceBuilder.Common/sql/*.sql $(ls "$ROOT"/*/sql/*.sql 2> /dev/null | grep -v '/SpaceBuilder.Common/'); do
        "${SQL[@]}" dbo < "$f" || { echo "loading $f failed" >&2; return 1; }
    done
    dotnet build "$ROOT/stubs/SqlServer" -c Release -nologo -v q > "$RUN/sqlserver-build.log" || { cat "$RUN/sqlserver-build.log"; return 1; }
    dotnet "$ROOT/stubs/SqlServer/bin/Release/SqlServer.dll" "$ROOT/web/Config/connectionStrings.config" "$SOCK" > "$RUN/sqlserver.log" 2>&1 &
    echo $! > "$RUN/sqlserver.pid"
    for _ in $(seq 100); do (exec 3<> "/dev/tcp/127.0.0.1/$PORT") 2> /dev/null && return 0; sleep 0.2; done
    echo "the SQL Server stand-in did not start; see $RUN/sqlserver.log" >&2
    return 1
}

"$1"
