#!/bin/bash
# Starts LecTester the way a user runs it here: builds it, makes a private network (only
# loopback, with the multicast route), starts the stand-in controller (stubs/LecController) in
# it, and runs `mono LecTester.exe` in it from the program's folder, with the registry stand-in
# (stubs/registry, copied to a temporary folder), MONO_IOMAP=all and the user's DISPLAY.
# Everything it started is cleaned up when the program ends. Run as root.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
dotnet build "$ROOT/LecTester.slnx" -nologo -v q >&2
REGISTRY=$(mktemp -d)
trap 'rm -rf "$REGISTRY"' EXIT
cp -r "$ROOT/stubs/registry/LocalMachine" "$REGISTRY/"
export MONO_REGISTRY_PATH="$REGISTRY" MONO_IOMAP=all ROOT
bash "$ROOT/stubs/netns.sh" bash -c '
    cd "$ROOT/stubs/LecController/bin/Debug/net48"
    mono LecController.exe AdminConfig.xml > /dev/null &
    CONTROLLER=$!
    trap "kill $CONTROLLER" EXIT
    cd "$ROOT/LecTester/bin/Debug/net48"
    mono LecTester.exe'
