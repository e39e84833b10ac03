#!/usr/bin/env bash
# Serves the site of this folder: fastcgi-mono-server4 behind nginx, both on 127.0.0.1.
# SITE_PORT (default 8080) is the web port, FASTCGI_PORT (default 9000) the FastCGI one.
# Run it after `dotnet build`; it stays in the foreground until stopped.
set -eu
site=$(cd "$(dirname "$0")" && pwd)
port=${SITE_PORT:-8080}
fcgi=${FASTCGI_PORT:-9000}
run=${SITE_RUN:-${TMPDIR:-/tmp}/esniper-site-$port}
mkdir -p "$run"
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  proxy_temp_path $run/proxy;
  uwsgi_temp_path $run/uwsgi;
  scgi_temp_path $run/scgi;
  client_max_body_size 100m;
  server {
    listen 127.0.0.1:$port;
    root $site;
    location / {
      fastcgi_pass 127.0.0.1:$fcgi;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fcgi > "$run/fastcgi.log" 2>&1 &
trap 'kill $! 2>/dev/null' EXIT
nginx -c "$run/nginx.conf"
