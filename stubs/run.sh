#!/usr/bin/env bash
# Starts TorreVia here: builds the cloud stand-in and the phone once, starts the cloud stand-in on 127.0.0.1
# (unless one already answers there) and stops it at the end, then starts the phone, which reads its commands
# from stdin (stubs/run.sh < steps.txt). Build output and the cloud's log go to stderr; stdout is the phone's.
# Settings: TORREVIA_DATA_DIR, the phone's data folder (default ~/.torrevia-phone; a new folder is a newly
# installed app); the cloud's own (TORREVIA_CLOUD_PORT, default 5080, and the others in stubs/Cloud/Program.cs).
# --no-build runs what was built before.
set -euo pipefail
cd "$(dirname "$0")/.."
export TORREVIA_DATA_DIR="${TORREVIA_DATA_DIR:-$HOME/.torrevia-phone}"
port="${TORREVIA_CLOUD_PORT:-5080}"

if [ "${1:-}" != "--no-build" ]; then
  for project in stubs/Cloud stubs/Phone; do
    dotnet build "$project" -nologo -v q >&2 || { echo "run.sh: $project does not build" >&2; exit 1; }
  done
fi

answers() { (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; }

cloud=""
trap '[ -n "$cloud" ] && kill "$cloud" 2>/dev/null; true' EXIT
if ! answers; then
  dotnet stubs/Cloud/bin/Debug/net10.0/Cloud.dll </dev/null >&2 &
  cloud=$!
  for _ in $(seq 1 100); do
    answers && break
    kill -0 "$cloud" 2>/dev/null || { echo "run.sh: the cloud stand-in stopped" >&2; exit 1; }
    sleep 0.2
  done
  answers || { echo "run.sh: the cloud stand-in does not answer on 127.0.0.1:$port" >&2; exit 1; }
fi

dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll
