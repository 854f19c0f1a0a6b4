#!/usr/bin/env bash
# Builds the site, then serves it on http://127.0.0.1:${PORT:-8080}/Default.aspx with Mono's FastCGI server
# behind nginx, and the SQL Server stand-in of stubs/SqlServer on 127.0.0.1:14330 (data in ${DATA_DIR:-.data}).
# Ctrl-C stops all three.
set -eu
cd "$(dirname "$0")"
top=$(pwd)
port=${PORT:-8080}
data=$(realpath -m "${DATA_DIR:-.data}")
if ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-fastcgi-server4 nginx-light
fi
dotnet build -nologo -v q src/LantaRex.csproj
dotnet build -nologo -v q -o .run/sqlserver stubs/SqlServer/SqlServer.csproj
mkdir -p .run/nginx "$data"
cat > .run/nginx/nginx.conf <<CONF
daemon off;
pid $top/.run/nginx/nginx.pid;
error_log $top/.run/nginx/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $top/.run/nginx;
  fastcgi_temp_path $top/.run/nginx;
  server {
    listen 127.0.0.1:$port;
    root $top/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
CONF
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait' EXIT
trap 'exit 0' INT TERM
dotnet .run/sqlserver/SqlServer.dll 14330 "$data" & pids+=($!)
(cd src && exec fastcgi-mono-server4 /applications=/:. /socket=tcp:127.0.0.1:9000 /printlog=false) & pids+=($!)
nginx -c "$top/.run/nginx/nginx.conf" -p "$top/.run/nginx" & pids+=($!)
echo "Serving http://127.0.0.1:$port/Default.aspx (Ctrl-C stops)"
wait
