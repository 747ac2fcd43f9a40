#!/usr/bin/env bash
# Starts the program: the stand-in game server (stubs/GameServer) and one player (player/).
#   bash start.sh [player options]          server + player (data in run/player1)
#   PLAYER=2 bash start.sh [player options] one more player against the server already running
# Server options come from SERVER_ARGS, e.g. SERVER_ARGS="--ai-wait 30 --notice Hello".
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p run
dotnet build -nologo -v q player/Player.csproj >&2
dotnet build -nologo -v q stubs/GameServer/GameServer.csproj >&2
if [ "${PLAYER:-1}" = 1 ]; then
  rm -f run/server.log
  dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll --https-port 0 --tcp-port 0 --cert run/server-cert.pem ${SERVER_ARGS:-} > run/server.log 2>&1 &
  server=$!
  trap 'kill $server 2>/dev/null' EXIT
  until grep -q '^listening' run/server.log 2>/dev/null; do kill -0 $server || { cat run/server.log; exit 1; }; sleep 0.2; done
  sed -n 's/^listening https=\([0-9]*\).*/\1/p' run/server.log > run/master-port
fi
SSL_CERT_FILE=run/server-cert.pem dotnet player/bin/Debug/net10.0/Player.dll \
  --master "127.0.0.1:$(cat run/master-port)" --data "run/player${PLAYER:-1}" "$@"
