#!/bin/bash
# Builds and starts JALRITRA_FER on this machine: MariaDB, Mono's ASP.NET (fastcgi-mono-server4) and nginx on 127.0.0.1:8080.
set -e
cd "$(dirname "$0")"
RUN=/tmp/jalritra
mkdir -p $RUN
kill $(cat $RUN/*.pid 2>/dev/null) 2>/dev/null || true
dotnet build src/Mobile/JALRITRA_FER -nologo -v q

service mariadb start
mariadb < src/Mobile/JALRITRA_FER/App_Data/schema.sql

nohup fastcgi-mono-server4 /applications=/:src/Mobile/JALRITRA_FER,/epost:stubs/epost /socket=tcp:127.0.0.1:9000 \
    > $RUN/fastcgi.log 2>&1 &
echo $! > $RUN/fastcgi.pid

cat > $RUN/nginx.conf <<NGINX
pid $RUN/nginx.pid;
error_log $RUN/nginx.log;
events {}
http {
    access_log $RUN/access.log;
    server {
        listen 127.0.0.1:8080;
        root $PWD/src/Mobile/JALRITRA_FER;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
NGINX
nginx -c $RUN/nginx.conf

for i in $(seq 60); do
    curl -sf -o /dev/null http://127.0.0.1:8080/Service/LaborService.svc && exit 0
    sleep 2
done
echo "LaborService did not answer; see $RUN/fastcgi.log" >&2
exit 1
