#!/usr/bin/env bash
# Starts the stand-in meter (stubs/Meter) and runs the example against it over TCP or over the
# meter's pseudo-terminal, with a database of its own; then stops the meter.
# usage: example/run.sh MPR|GALTETOR tcp|serial [START END]
set -euo pipefail
cd "$(dirname "$0")/.."
family=${1:-MPR}; link=${2:-tcp}; start=${3:-2026-11-30T22:00}; end=${4:-2026-12-01T00:00}
dotnet build LogReader.slnx -v q -nologo > /dev/null
dir=$(mktemp -d)
mkfifo "$dir/stdin"
dotnet stubs/Meter/bin/Debug/net10.0/Meter.dll --family "$family" --port 0 --serial --count 12 --end "$end" < "$dir/stdin" > "$dir/meter.log" &
exec 3> "$dir/stdin"   # the meter serves while its stdin is open
until grep -q '^Serial ' "$dir/meter.log"; do sleep 0.2; done
cat "$dir/meter.log"
port=$(sed -n 's/^TCP 127.0.0.1://p' "$dir/meter.log")
if [ "$link" = serial ]; then
    args=(serial "${family}Line" 1 3 9600 8 1 0)
else
    args=(tcp "${family}Port" 1 127.0.0.1 "$port")
fi
env "ProgramFiles(x86)=$dir/" MODBUSFT_COM3="$(sed -n 's/^Serial //p' "$dir/meter.log")" \
    dotnet example/bin/Debug/net10.0/Example.dll "${args[@]}" "$start" "$end"
exec 3>&-
wait
