#!/bin/bash
# Builds everything (restore needs the package registry), then runs the tests inside a
# private network (stubs/netns.sh).
set -eo pipefail
cd "$(dirname "$0")/.."
dotnet build LecTester.slnx
bash stubs/netns.sh dotnet test LecTester.slnx --no-build
