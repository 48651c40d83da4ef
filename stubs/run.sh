#!/usr/bin/env bash
# Starts the USB License Key Updater here under Mono, pointed at this machine, with the stand-ins:
# the key stand-in (each file in $SOLNOLOR_KEYS, default keys/, is a plugged-in key) and the
# key-update service stand-in on 127.0.0.1:$PORT (default 8080) with the records in $KEY_RECORDS
# (default records.json). SERVICE_USER and SERVICE_PASSWORD make the service demand them.
# Without a DISPLAY it starts Xvfb on :99.
set -e
cd "$(dirname "$0")/.."
export SOLNOLOR_KEYS="${SOLNOLOR_KEYS:-$PWD/keys}"
RECORDS="${KEY_RECORDS:-$PWD/records.json}"
PORT="${PORT:-8080}"
mkdir -p "$SOLNOLOR_KEYS"
[ -f "$RECORDS" ] || echo '{}' > "$RECORDS"

make -s -C stubs
dotnet build src/UsbKeyUpdater -c Release -o build/app -nologo -clp:ErrorsOnly
cp stubs/Solnolor.Net.dll.config stubs/libsolnolorkey.so build/app/
sed -i "s#key=\"ServerUrl\" value=\"[^\"]*\"#key=\"ServerUrl\" value=\"http://127.0.0.1:$PORT/\"#" build/app/UsbKeyUpdater.exe.config

python3 stubs/keyservice.py "$RECORDS" --port "$PORT" ${SERVICE_USER:+--user "$SERVICE_USER" --password "$SERVICE_PASSWORD"} &
PIDS=$!
if [ -z "$DISPLAY" ]; then
	Xvfb :99 -screen 0 1024x1024x24 & PIDS="$PIDS $!"
	export DISPLAY=:99
fi
trap 'kill $PIDS 2>/dev/null' EXIT
mono build/app/UsbKeyUpdater.exe
