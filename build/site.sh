#!/usr/bin/env bash
# Hosts the web site laid out by build/layout.sh (<root>/IIS): fastcgi-mono-server4 runs the ASP.NET site, nginx in
# front of it listens where IIS would (http://FRONT:PORT/) and hands /comWelmeRel/ to the gateway service's push/RPC
# listener, which binds the service's ServerAddress on the same port (as HTTP.sys shares port 80 between IIS and the
# service on Windows).
# usage: build/site.sh start|stop <root>
#   FRONT (default 127.0.0.2): the site's address; PORT (default 80): the site settings' HTTP_PUSH_PORT;
#   FCGIPORT (default 9000): the FastCGI socket on 127.0.0.1.
# The service builds its URLs to the site (RPCMirrorer -> Services/System.ashx) from the site setting URI_HOSTNAME:
# the database package written here sets it to FRONT while it is missing or empty (the service installs it at its
# next start, with the other packages; an administrator may change it in SiteAdmin's site settings).
set -euo pipefail
cd "$(dirname "$0")/.."
cmd=${1:?usage: build/site.sh start|stop <root>}
root=$(cd "${2:?usage: build/site.sh start|stop <root>}" && pwd)
FRONT=${FRONT:-127.0.0.2}
PORT=${PORT:-80}
FCGIPORT=${FCGIPORT:-9000}
site="$root/site"
stop() {
  pids=$(cat "$site/nginx.pid" "$site/fastcgi.pid" 2>/dev/null || true)
  [ -f "$site/nginx.pid" ] && kill "$(cat "$site/nginx.pid")" 2>/dev/null || true
  [ -f "$site/fastcgi.pid" ] && kill "$(cat "$site/fastcgi.pid")" 2>/dev/null || true
  rm -f "$site/nginx.pid" "$site/fastcgi.pid"
  # waits until they have exited: the new ones bind the same ports
  for i in $(seq 1 60); do kill -0 $pids 2>/dev/null || break; sleep 0.5; done
}
if [ "$cmd" = stop ]; then stop; exit 0; fi
[ -f "$root/IIS/Web.config" ] || { echo "$root/IIS/Web.config is missing: run build/layout.sh $root first" >&2; exit 1; }
stop
mkdir -p "$site/tmp" "$root/IIS/logs"
# The service's listeners bind its ServerAddress (WelmeRel.Service.exe.config).
svc=$(sed -n 's/.*key="ServerAddress" value="\([^"]*\)".*/\1/p' "$root/Privitix NMEA Service/WelmeRel.Service.exe.config" 2>/dev/null | head -1)
SERVICE=${svc:-127.0.0.1}
sed -e "s|@ROOT@|$root|g" -e "s|@FRONT@|$FRONT|g" -e "s|@PORT@|$PORT|g" -e "s|@SERVICE@|$SERVICE|g" -e "s|@FCGIPORT@|$FCGIPORT|g" \
  build/nginx-site.conf > "$site/nginx.conf"
sed "s|@FRONT@|$FRONT|g" build/site-front/SiteFront.MySQL.sql > "$root/IIS/Packages/SiteFront.MySQL.sql"
cp build/site-front/SiteFront.Package.xml build/site-front/SiteFront.Module.xml "$root/IIS/Packages"/
cd "$root/IIS"
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$root/IIS/" /socket=tcp:127.0.0.1:$FCGIPORT \
  /logfile="$site/fastcgi.log" /loglevels=Standard > "$site/fastcgi.out" 2>&1 &
echo $! > "$site/fastcgi.pid"
nginx -p "$site" -c "$site/nginx.conf"
for i in $(seq 1 30); do (exec 3<>/dev/tcp/127.0.0.1/$FCGIPORT) 2>/dev/null && break; sleep 1; done
# The first request compiles and loads the site (long under load): done here, so that the service started next finds it
# answering (its first mirrored change to Services/System.ashx waits only ten seconds).
curl -s -o /dev/null -m 180 "http://$FRONT:$PORT/Index.aspx" || true
echo "site on http://$FRONT:$PORT/ (root $root/IIS)"
