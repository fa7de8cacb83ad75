#!/usr/bin/env bash
# Starts the app here: builds what is missing, starts the back-office stand-in on
# 127.0.0.1:5080, then the device shell (stubs/Android) with Login open; reads commands from
# the terminal or a piped file. The back office stops when the shell ends.
# Usage: ./device.sh [dataDir]   (default ./.device, kept between runs; delete it for a fresh install)
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -nologo -v q src >/dev/null
dotnet build -nologo -v q stubs/BackOffice >/dev/null
mono stubs/BackOffice/bin/Debug/net48/BackOffice.exe </dev/null &
backoffice=$!
trap 'kill $backoffice 2>/dev/null' EXIT
for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null && break; sleep 0.1; done
mono src/bin/Debug/net48/Mono.Android.exe "$(realpath -m "${1:-.device}")"
