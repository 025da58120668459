#!/bin/bash
# Builds the page and serves it at http://localhost:8080/Automatic_Receive.aspx until stopped.
cd "$(dirname "$0")" || exit 1
dotnet build src || exit 1
fastcgi-mono-server4 --applications=/:src --socket=tcp:127.0.0.1:9000 &
/usr/sbin/nginx -p "$PWD" -c nginx.conf -e stderr &
trap 'kill $(jobs -p)' EXIT
wait -n
