#!/usr/bin/env bash
# Serves the back end's web root (src/BusinessLogicLayer, built by `dotnet build src`) on
# http://127.0.0.1:PORT/: Mono's fastcgi-mono-server4 runs the ASMX services, nginx passes it the
# requests. Runs in the foreground; Ctrl+C or SIGTERM to this script stops both.
# Usage: bash start.sh [PORT [FASTCGI_PORT [WEBROOT]]]   (defaults: 8080, PORT+1, src/BusinessLogicLayer)
set -eu
port=${1:-8080}
fcgi=${2:-$((port + 1))}
webroot=$(cd "${3:-$(dirname "$0")/src/BusinessLogicLayer}" && pwd)
run=$(mktemp -d)
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
events {}
http {
  access_log off;
  client_body_temp_path $run;
  server {
    listen 127.0.0.1:$port;
    root $webroot;
    location / {
      fastcgi_pass 127.0.0.1:$fcgi;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
fastcgi-mono-server4 /applications=/:"$webroot" /socket=tcp:127.0.0.1:"$fcgi" &
nginx -p "$run" -e "$run/error.log" -c "$run/nginx.conf" &
wait
