#!/usr/bin/env bash
# The one entry point: install, build, test and start the teaching-evaluation web application.
#   bash run.sh install   packages from Debian, NuGet and npm
#   bash run.sh build     install, then build every project
#   bash run.sh test      build, start PostgreSQL and the SQL Server stand-in on a fresh database, run the tests
#   bash run.sh start     build, then serve the application at http://127.0.0.1:${PORT:-8080}/TeachEval/ until Ctrl-C
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
UI=$ROOT/UI
RUN=$ROOT/.run
export MONO_IOMAP=all
mkdir -p "$RUN"

install() {
  local packages="mono-complete mono-fastcgi-server4 libmono-system-web-mvc3.0-cil nginx postgresql python3-psycopg2 fonts-dejavu-core"
  if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null
  fi
  dotnet restore -v q Tests/Tests.csproj
  (cd "$UI" && npm install --no-audit --no-fund --silent)
  rm -rf "$UI/lib/layui" && mkdir -p "$UI/lib" && cp -r "$UI/node_modules/layui/dist" "$UI/lib/layui"
}

build() {
  install
  dotnet build -v q --no-restore -nologo Tests/Tests.csproj
}

# database NAME PORT: PostgreSQL with the database NAME, and the stand-in for it on PORT.
database() {
  local name=$1 port=$2
  if ! pg_ctlcluster 15 main status >/dev/null 2>&1; then
    pg_ctlcluster 15 main start
    PG_STARTED=1
  fi
  until su postgres -c "psql -qtAc 'select 1'" >/dev/null 2>&1; do sleep 0.5; done
  su postgres -c "psql -qtAc \"do \\\$\\\$ begin if not exists (select from pg_roles where rolname='teacheval') then create role teacheval login password 'teacheval'; end if; end \\\$\\\$\""
  if [ "${FRESH:-}" = 1 ]; then su postgres -c "psql -qtAc 'drop database if exists $name with (force)'"; fi
  local fresh=0
  if ! su postgres -c "psql -qtAc \"select 1 from pg_database where datname='$name'\"" | grep -q 1; then
    su postgres -c "psql -qtAc 'create database $name owner teacheval'"
    fresh=1
  fi
  /usr/bin/python3 stubs/SqlServer/tds_server.py "$port" "host=127.0.0.1 dbname=$name user=teacheval password=teacheval" Database/schema.sql >"$RUN/tds-$port.log" 2>&1 &
  STARTED="$STARTED $!"
  until (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.2; done
  if [ $fresh = 1 ]; then
    SQL_FILE=Database/schema.sql SQL_CONNECTION="Data Source=127.0.0.1,$port;Initial Catalog=$name;User ID=sa;Password=sa;Pooling=false" \
      csharp -r:System.Data Database/load.cs
  fi
}

# sms PORT: the SMS gateway stand-in, with the account that the seed's MessSet holds; the program
# reaches it through http_proxy.
sms() {
  /usr/bin/python3 stubs/Sms/sms_server.py "$1" teacheval 5e1f0c2a9b7d4e83 "$RUN/sms.log" >"$RUN/sms-$1.out" 2>&1 &
  STARTED="$STARTED $!"
  until (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null; do sleep 0.2; done
  export http_proxy=http://127.0.0.1:$1
}

# Stops what this run started.
STARTED=""
PG_STARTED=""
stop() {
  for pid in $STARTED; do kill "$pid" 2>/dev/null || true; done
  if [ -n "$PG_STARTED" ]; then pg_ctlcluster 15 main stop || true; fi
}

test() {
  build
  trap stop EXIT
  FRESH=1 database teacheval_test 14331
  sms 8026
  local runner=$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
  mono "$runner" Tests/bin/Tests.dll -parallel none | tee "$RUN/test.log" || true
  [[ $(cat "$RUN/test.log") =~ Total:\ ([0-9]+),\ Errors:\ ([0-9]+),\ Failed:\ ([0-9]+) ]]
  local total=${BASH_REMATCH[1]} bad=$((BASH_REMATCH[2] + BASH_REMATCH[3]))
  echo "$((total - bad)) passed, $bad failed"
  [ "$bad" = 0 ]
}

start() {
  build
  trap stop EXIT INT TERM
  database teacheval 14330
  sms 8025
  local port=${PORT:-8080}
  # The application lives in a virtual directory, as its links expect (ExcelHelper builds the error
  # workbook's link from the application path).
  fastcgi-mono-server4 --applications=/TeachEval:"$UI" --socket=tcp:127.0.0.1:9000 >"$RUN/fastcgi.log" 2>&1 &
  STARTED="$STARTED $!"
  cat >"$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx-$port.pid;
error_log $RUN/nginx-error.log;
events {}
http {
  include /etc/nginx/mime.types;
  access_log $RUN/nginx-access.log;
  client_max_body_size 20m;
  charset utf-8;
  server {
    listen 127.0.0.1:$port;
    location ~ ^/(TeachEval/?)?\$ { return 302 /TeachEval/Home/Login; }
    location /TeachEval/ {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
CONF
  nginx -c "$RUN/nginx.conf" &
  STARTED="$STARTED $!"
  echo "Serving http://127.0.0.1:$port/TeachEval/ (Admin / admin123); Ctrl-C stops."
  wait
}

"${1:-test}"
