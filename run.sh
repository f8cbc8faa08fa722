#!/usr/bin/env bash
# Installs what is missing, builds, makes fresh databases and serves the site at http://127.0.0.1:8080.
#   ./run.sh start   serves until Ctrl-C
#   ./run.sh test    serves, runs the tests in tests/, then stops the site
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD RUN=$PWD/.run
mkdir -p "$RUN"
export MONO_IOMAP=all DOTNET_NOLOGO=1 DOTNET_CLI_TELEMETRY_OPTOUT=1

need=""
for p in mono-devel mono-fastcgi-server4 libmono-microsoft-web-infrastructure1.0-cil nginx-light postgresql; do
  dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi

# PostgreSQL: start the machine's cluster, then make both databases anew.
read -r ver cluster _ status _ < <(pg_lsclusters -h | head -1) || { pg_createcluster 15 main; ver=15 cluster=main status=down; }
[ "$status" = online ] || pg_ctlcluster "$ver" "$cluster" start
export PGOPTIONS="-c client_min_messages=warning"
su_psql() { runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 "$@"; }
su_psql -c "DROP DATABASE IF EXISTS calculadora WITH (FORCE)" -c "DROP DATABASE IF EXISTS calculadora_td WITH (FORCE)" \
  -c "DO \$\$ BEGIN CREATE ROLE calculadora LOGIN PASSWORD 'calculadora'; EXCEPTION WHEN duplicate_object THEN NULL; END \$\$" \
  -c "CREATE DATABASE calculadora OWNER calculadora" -c "CREATE DATABASE calculadora_td OWNER calculadora"
export PGPASSWORD=calculadora
psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U calculadora -d calculadora -f db/schema.sql -f stubs/datos.sql
psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U calculadora -d calculadora_td -f stubs/almacen.sql

dotnet build src -nologo -v q

cat > "$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx.log;
daemon off;
events {}
http {
  access_log off;
  client_body_temp_path $RUN/tmp; fastcgi_temp_path $RUN/tmp; proxy_temp_path $RUN/tmp; uwsgi_temp_path $RUN/tmp; scgi_temp_path $RUN/tmp;
  server {
    listen 127.0.0.1:8080;
    root $ROOT/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
CONF
mkdir -p "$RUN/tmp"
fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:9000 >"$RUN/fastcgi.log" 2>&1 &
MONO_PID=$!
nginx -c "$RUN/nginx.conf" &
NGINX_PID=$!
trap 'kill $NGINX_PID $MONO_PID 2>/dev/null || true' EXIT
for i in $(seq 1 120); do
  curl -sf -o /dev/null http://127.0.0.1:8080/Account/Login && break
  sleep 1
done

case "${1:-start}" in
  test) dotnet test tests -nologo ;;
  *) echo "Sitio en http://127.0.0.1:8080 (usuarios de prueba en stubs/usuarios.txt). Ctrl-C para parar."; wait $MONO_PID ;;
esac
