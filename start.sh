#!/usr/bin/env bash
# Starts the SQL Server stand-in, the page under fastcgi-mono-server4 and nginx in front of it:
# http://127.0.0.1:8080/WebForm1.aspx. Stopping this script ends all three.
cd "$(dirname "$0")"
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap exit INT TERM
python3 stubs/sqlserver.py src/App_Data/AGENDAMENTO_SERVICO.sql &
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/" -c nginx.conf -g 'daemon off;' &
wait -n
