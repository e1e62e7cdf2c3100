#!/usr/bin/env bash
# scripts/site.sh start|stop: serves web/ through fastcgi-mono-server4 behind nginx on 127.0.0.1.
set -euo pipefail
source "$(dirname "$0")/env.sh"
mkdir -p "$RUN"

stop() {
    for name in nginx fastcgi; do
        if [ -f "$RUN/$name.pid" ]; then
            kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
            rm -f "$RUN/$name.pid"
        fi
    done
}

start() {
    stop
    cat > "$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
    access_log $RUN/nginx-access.log;
    client_body_temp_path $RUN/nginx-body;
    fastcgi_temp_path $RUN/nginx-fastcgi;
    proxy_temp_path $RUN/nginx-proxy;
    uwsgi_temp_path $RUN/nginx-uwsgi;
    scgi_temp_path $RUN/nginx-scgi;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:$SITE_PORT;
        root $ROOT/web;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
    }
}
CONF
    (cd "$ROOT/web" && exec fastcgi-mono-server4 /applications=/:"$ROOT/web" \
        /socket=tcp:127.0.0.1:$FASTCGI_PORT /printlog=false > "$RUN/fastcgi.log" 2>&1) &
    echo $! > "$RUN/fastcgi.pid"
    nginx -c "$RUN/nginx.conf"
    for _ in $(seq 60); do
        code=$(curl -s -o /dev/null -w '%{http_code}' "$SITE_URL" || true)
        [ "$code" != 000 ] && [ "$code" != 502 ] && return 0
        sleep 1
    done
    echo "the site did not answer at $SITE_URL; see $RUN/fastcgi.log" >&2
    return 1
}

"$1"
