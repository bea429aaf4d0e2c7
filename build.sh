#!/usr/bin/env bash
# Installs what this machine lacks, builds both programs and every stand-in, and runs the tests
# under a virtual display.
set -eo pipefail
cd "$(dirname "$0")"
packages="mono-complete xvfb xauth libgdiplus gcc libx11-dev x11-utils fonts-wqy-zenhei"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
dotnet build tests/Tests.csproj -c Release
cd tests/bin/Release/net48
xvfb-run -a mono xunit.console.exe Tests.dll -noshadow
