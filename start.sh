#!/usr/bin/env bash
# Serves the site (src/) with nginx and fastcgi-mono-server4 on 127.0.0.1, with the stand-ins of stubs/.
# Settings (environment): PORT (default 8080), FCGI_PORT (PORT+1), EWS_PORT (PORT+2: the Exchange Web Services stand-in), SITE (default src), RUN_DIR (default .run),
# DATA_DIR (default RUN_DIR/data: the stand-in's database files), NO_BUILD=1 to skip the build.
# slapd (for Active Directory) listens on the port of web.config's adpath, with stubs/ldap's schema and seed entries.
# The SQL Server stand-in listens on the port of web.config's connection string; a new database is made from app_data/<database>.sql.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
SITE="$(cd "${SITE:-$ROOT/src}" && pwd)"
PORT="${PORT:-8080}"
FCGI_PORT="${FCGI_PORT:-$((PORT + 1))}"
EWS_PORT="${EWS_PORT:-$((PORT + 2))}"
RUN="${RUN_DIR:-$ROOT/.run}"
mkdir -p "$RUN/nginx"
RUN="$(cd "$RUN" && pwd)"
DATA="${DATA_DIR:-$RUN/data}"
CONN="$(grep -o 'Data Source=[^"]*' "$SITE/web.config" | head -1)"
SQL_PORT="$(echo "$CONN" | sed -n 's/.*Data Source=[^,;]*,\([0-9]*\).*/\1/p')"
DB="$(echo "$CONN" | sed -n 's/.*Initial Catalog=\([^;]*\).*/\1/p')"
STUBS="dotnet $ROOT/stubs/bin/Stubs.dll"
LDAP_PORT="$(grep -o 'LDAP://127.0.0.1:[0-9]*' "$SITE/web.config" | head -1 | sed 's/.*://')"
[ "${NO_BUILD:-}" = 1 ] || "$ROOT/build.sh"

pids=()
cleanup() { trap - EXIT INT TERM; kill "${pids[@]}" 2>/dev/null || true; wait 2>/dev/null || true; }
trap cleanup EXIT
trap 'exit 0' INT TERM

wait_port() { for _ in $(seq 1 300); do (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; sleep 0.2; done; echo "port $1 did not open" >&2; return 1; }

cat > "$RUN/nginx/nginx.conf" <<CONF
daemon off;
worker_processes 1;
pid $RUN/nginx/nginx.pid;
error_log $RUN/nginx/error.log;
events { worker_connections 256; }
http {
  access_log off;
  client_body_temp_path $RUN/nginx/body; fastcgi_temp_path $RUN/nginx/fastcgi;
  proxy_temp_path $RUN/nginx/proxy; uwsgi_temp_path $RUN/nginx/uwsgi; scgi_temp_path $RUN/nginx/scgi;
  client_max_body_size 50m;
  fastcgi_read_timeout 600s;
  server {
    listen 127.0.0.1:$PORT;
    root $SITE;
    location ~* ^/(app_data|bin|obj|Helpdesk/dbback)/ { deny all; }
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
    }
  }
}
CONF

[ -f "$DATA/$DB.db" ] || $STUBS sqlcmd "$DATA" "$DB" "$SITE/app_data/$DB.sql"
$STUBS sql "$SQL_PORT" "$DATA" > "$RUN/sqlserver.log" 2>&1 &
pids+=($!)
wait_port "$SQL_PORT"

if [ ! -d "$RUN/ldap" ]; then
  mkdir -p "$RUN/ldap"
  sed "s|@STUBS@|$ROOT/stubs|; s|@RUN@|$RUN|" "$ROOT/stubs/ldap/slapd.conf" > "$RUN/slapd.conf"
  slapadd -f "$RUN/slapd.conf" -l "$ROOT/stubs/ldap/seed.ldif" > "$RUN/slapadd.log" 2>&1
fi
slapd -f "$RUN/slapd.conf" -h "ldap://127.0.0.1:$LDAP_PORT/" -d 0 > "$RUN/slapd.log" 2>&1 &
pids+=($!)
wait_port "$LDAP_PORT"

$STUBS ews "$EWS_PORT" "$RUN/ews" > "$RUN/ews.log" 2>&1 &
pids+=($!)
wait_port "$EWS_PORT"

# No file watching: the settings pages rewrite web.config, and a restart per write hangs this Mono.
export MONO_IOMAP=all MONO_MANAGED_WATCHER=disabled
fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:"$FCGI_PORT" > "$RUN/fastcgi.log" 2>&1 &
pids+=($!)
wait_port "$FCGI_PORT"
nginx -c "$RUN/nginx/nginx.conf" > "$RUN/nginx/out.log" 2>&1 &
pids+=($!)
wait_port "$PORT"
echo "Exchange Web Services stand-in: http://127.0.0.1:$EWS_PORT/EWS/Exchange.asmx (messages in $RUN/ews)"
echo "Site: http://127.0.0.1:$PORT/Vote/Admin/Default.aspx"
wait
