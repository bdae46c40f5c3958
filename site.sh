#!/usr/bin/env bash
# Starts the site (src/, built into src/bin by dotnet build) on http://127.0.0.1:${PORT:-8080}/Login.aspx:
# fastcgi-mono-server4 as the ASP.NET host behind nginx. Runs until stopped (Ctrl+C).
set -e
root="$(cd "$(dirname "$0")/src" && pwd)"
port="${PORT:-8080}"
run="$(mktemp -d)"
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run;
  fastcgi_temp_path $run;
  client_max_body_size 10m;
  server {
    listen 127.0.0.1:$port;
    root $root;
    index Login.aspx;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$((port + 1000));
    }
  }
}
CONF
cd "$root"
fastcgi-mono-server4 --socket=tcp:127.0.0.1:$((port + 1000)) --root="$root" --applications=/:"$root" &
nginx -c "$run/nginx.conf" &
echo "site: http://127.0.0.1:$port/Login.aspx"
wait
