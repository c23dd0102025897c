#!/usr/bin/env bash
# Construit les deux parties, place les DLL dans example/bin/ et get_image.aspx à côté de
# Default.aspx, puis sert le site sur http://127.0.0.1:PORT/ par fastcgi-mono-server4 derrière nginx.
# Usage : bash example/start.sh [PORT]  (8080 par défaut ; FastCGI sur PORT+1, ou FCGI_PORT).
# Ctrl-C (ou SIGTERM) arrête les deux serveurs.
set -euo pipefail
SITE="$(cd "$(dirname "$0")" && pwd)"
RACINE="$(dirname "$SITE")"
PORT="${1:-${PORT:-8080}}"
FCGI_PORT="${FCGI_PORT:-$((PORT + 1))}"

for projet in ComposantsJavaScript/ComposantsJavaScript.csproj aspnet20_cs_outils/aspnet20_cs_outils.csproj; do
  dotnet build "$RACINE/$projet" -c Release -nologo -v q -o "$SITE/bin" >&2
done
cp "$RACINE/aspnet20_cs_outils/get_image.aspx" "$SITE/"

TMP="$(mktemp -d)"
sed -e "s#@TMP@#$TMP#g" -e "s#@SITE@#$SITE#g" -e "s#@PORT@#$PORT#g" -e "s#@FCGI_PORT@#$FCGI_PORT#g" \
  "$SITE/nginx.conf" > "$TMP/nginx.conf"

fastcgi-mono-server4 /applications=/:"$SITE"/ /socket=tcp:127.0.0.1:"$FCGI_PORT" > "$TMP/fastcgi.log" 2>&1 &
FCGI=$!
nginx -e "$TMP/nginx-error.log" -c "$TMP/nginx.conf" &
NGINX=$!

arreter() {
  trap - INT TERM
  kill "$NGINX" "$FCGI" 2> /dev/null || true
  wait "$NGINX" "$FCGI" 2> /dev/null || true
  rm -rf "$TMP"
  exit 0
}
trap arreter INT TERM

echo "http://127.0.0.1:$PORT/"
wait -n "$NGINX" "$FCGI" || true
echo "un serveur s'est arrêté :" >&2
cat "$TMP/fastcgi.log" "$TMP/nginx-error.log" >&2 || true
arreter
