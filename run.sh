#!/usr/bin/env bash
# ./run.sh test   installs what it needs, builds, runs the tests
# ./run.sh start  builds, starts the server stand-in (stubs/CalnoVoServer, http://127.0.0.1:5080, its
#                 data in ./data), then the agent window (on $DISPLAY, else on Xvfb)
set -euo pipefail
cd "$(dirname "$0")"

packages="mono-devel libgdiplus xvfb fonts-dejavu-core"
if ! dpkg -s $packages >/dev/null 2>&1; then
    sudo=""; [ "$(id -u)" = 0 ] || sudo=sudo
    $sudo apt-get update -qq
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq $packages
fi
dotnet build -v q -nologo tests/CalnoVo.Agent.Tests
dotnet build -v q -nologo stubs/CalnoVoServer
gcc -shared -fPIC -o stubs/user32/libuser32.so stubs/user32/user32.c
export LD_LIBRARY_PATH=$PWD/stubs/user32${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}

case "${1:-}" in
test)
    runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
    home=$(mktemp -d)
    HOME=$home XDG_CONFIG_HOME=$home/.config xvfb-run -a -s "-screen 0 1280x800x24" \
        mono "$runner" tests/CalnoVo.Agent.Tests/bin/Debug/net48/CalnoVo.Agent.Tests.dll
    ;;
start)
    if [ -z "${DISPLAY:-}" ]; then
        export DISPLAY=:77
        Xvfb $DISPLAY -screen 0 1280x800x24 & sleep 1
    fi
    Logging__LogLevel__Default=Warning dotnet stubs/CalnoVoServer/bin/Debug/net10.0/CalnoVoServer.dll --DataDir data &
    server=$!; trap 'kill $server' EXIT
    mono src/CalnoVo.Agent.School/bin/Debug/net48/CalnoVo.Agent.School.exe
    ;;
*)
    echo "usage: ./run.sh test|start" >&2; exit 2
    ;;
esac
