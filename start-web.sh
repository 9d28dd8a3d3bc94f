#!/usr/bin/env bash
# Starts the web application of src/encryption at http://127.0.0.1:8080/Default.aspx: fastcgi-mono-server4
# behind nginx, with the stand-ins of stubs/ (the user's certificates and store, the feed, the native libraries).
# Its working directory, logs and files are in .web/. "bash start-web.sh stop" ends it.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
run=$root/.web
app=$root/src/encryption
for pid in "$run/nginx.pid" "$run/fastcgi.pid"; do
  [ -f "$pid" ] && kill "$(cat "$pid")" 2>/dev/null || true
  rm -f "$pid"
done
[ "${1:-}" = stop ] && exit 0

mkdir -p "$run/home" "$run/lib" "$run/ngx"
if [ ! -f "$app/bin/encryption.dll" ] || [ -n "$(find "$app" -name '*.cs' -newer "$app/bin/encryption.dll")" ]; then
  dotnet build "$app" -v q -nologo
fi
(cd "$run" && HOME=$run/home bash "$root/stubs/make-certificates.sh")
gcc -shared -fPIC -o "$run/lib/libCryptUI.so" "$root/stubs/cryptui/cryptui.c"
ln -sf libCryptUI.so "$run/lib/libCRYPT32.DLL.so"

cat > "$run/nginx.conf" <<EOF
daemon off;  pid $run/nginx.pid;  error_log $run/nginx-error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/ngx; fastcgi_temp_path $run/ngx; proxy_temp_path $run/ngx;
  uwsgi_temp_path $run/ngx; scgi_temp_path $run/ngx;
  server {
    listen 127.0.0.1:8080;
    root $app;
    location / {
      fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
  # stand-in for the feed that getprivatekey downloads, reached through http_proxy
  server {
    listen 127.0.0.1:8081;
    root $root/stubs/feed;
    default_type application/atom+xml;
  }
}
EOF
setsid nginx -c "$run/nginx.conf" </dev/null >/dev/null 2>&1 &
cd "$run"
HOME=$run/home LD_LIBRARY_PATH=$run/lib http_proxy=http://127.0.0.1:8081 \
  setsid fastcgi-mono-server4 /applications=/:"$app" /socket=tcp:127.0.0.1:9000 </dev/null >"$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
for i in $(seq 120); do
  if curl -sf -o /dev/null http://127.0.0.1:8080/Default.aspx; then
    echo "http://127.0.0.1:8080/Default.aspx"
    exit 0
  fi
  sleep 1
done
echo "the web application did not start; see $run/fastcgi.log" >&2
exit 1
