#!/usr/bin/env bash
# Starts the backend stand-in (stubs/Server) in the background, then the app (CalleRo.Host) against it.
set -euo pipefail
cd "$(dirname "$0")"
PORT="${PORT:-5080}"
dotnet build CalleRo.Host >/dev/null
dotnet build stubs/Server >/dev/null
LOG="$(mktemp)"
dotnet run --no-build --project stubs/Server -- --urls "http://127.0.0.1:$PORT" >"$LOG" 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
until grep -q "ready on" "$LOG"; do kill -0 $SERVER || { cat "$LOG"; exit 1; }; sleep 0.2; done
export URLLogin="http://127.0.0.1:$PORT/SELSAVIO/ws/api/"
export CALLERO_REACHABLE_HOST="127.0.0.1:$PORT"
export CALLERO_DATA="${CALLERO_DATA:-$HOME/.local/share/CalleRo}"
dotnet run --no-build --project CalleRo.Host
