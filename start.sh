#!/usr/bin/env bash
# Builds and starts the back end in the foreground: the SQL Server stand-in on 127.0.0.1:1433, the app under
# fastcgi-mono-server4 on 127.0.0.1:9000 and nginx on 127.0.0.1:8080. Ctrl-C or SIGTERM stops all of them.
set -e
cd "$(dirname "$0")"
for project in stubs/SqlServer/SqlServer.csproj src/CaltaRio.csproj; do
    dotnet build "$project" --disable-build-servers -nologo -v q
done
mkdir -p data/nginx/temp data/logs data/uploads
pids=()
stop() { trap - EXIT INT TERM; kill "${pids[@]}" 2>/dev/null; wait; }
trap stop EXIT
trap 'exit 0' INT TERM
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 1433 &
pids+=($!)
until (exec 3<> /dev/tcp/127.0.0.1/1433) 2> /dev/null; do
    kill -0 "${pids[0]}"
    sleep 0.2
done
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 /printlog=False &
pids+=($!)
nginx -p "$PWD/data/nginx" -c "$PWD/nginx.conf" &
pids+=($!)
echo "Serving http://127.0.0.1:8080/swagger"
wait -n
