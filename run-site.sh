#!/usr/bin/env bash
# Builds the site and serves it on http://127.0.0.1:${PORT:-8080}/ with its stand-ins:
# fastcgi-mono-server4 (on PORT+1) behind nginx, in the foreground; Ctrl-C (or SIGTERM to this script) stops both.
set -euo pipefail
cd "$(dirname "$0")"
port=${PORT:-8080}
site=$PWD/ASP
dotnet build Site.csproj -nologo -v q
bash stubs/build.sh
mkdir -p "$site/tmpplay" "$site/tmpdownload"
export MONO_IOMAP=all ODBCSYSINI=$PWD/stubs/build PATH=$PWD/stubs:$PATH
run=$(mktemp -d)
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events { worker_connections 64; }
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    server {
        listen 127.0.0.1:$port;
        root $site;
        index Default.aspx;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$((port + 1));
        }
    }
}
CONF
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$((port + 1)) &
fcgi=$!
nginx -e "$run/error.log" -c "$run/nginx.conf" &
web=$!
trap 'kill $fcgi $web 2>/dev/null; rm -rf "$run"' EXIT
trap 'exit 143' TERM INT
echo "Serving http://127.0.0.1:$port/Login.aspx (Ctrl-C stops it)"
wait
