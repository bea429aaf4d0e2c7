#!/usr/bin/env bash
# Starts a program built by build.sh, with the stand-ins it needs (see README.md).
#   bash start.sh altavo              AltaVo's main frame
#   bash start.sh payment CHARGE_ID   the SQL Server and installment-platform stand-ins, then
#                                     RALRORA.PayMent.FQA for that charge
set -e
cd "$(dirname "$0")"
top=$PWD
case "$1" in
altavo)
    cd AltaVo/bin/Release/net48
    exec mono AltaVo.exe
    ;;
payment)
    (cd stubs/SqlServer/bin/Release/net48 && exec mono SqlServerStub.exe) &
    sql=$!
    (cd stubs/Platform/bin/Release/net48 && exec mono PlatformStub.exe) &
    platform=$!
    trap 'kill $sql $platform' EXIT
    for port in 14330 18080; do
        for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
    done
    cd "$top/RALRORA/bin/Release/net48"
    mono RALRORA.PayMent.FQA.exe "${@:2}"
    ;;
*)
    echo "usage: bash start.sh altavo | bash start.sh payment CHARGE_ID" >&2
    exit 2
    ;;
esac
