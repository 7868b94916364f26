#!/usr/bin/env bash
# Builds everything and runs the tests (xunit's console runner under Mono).
set -e
cd "$(dirname "$0")"
dotnet build Game.slnx -v q -nologo
MONO_IOMAP=all mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Debug/Tests.dll "$@"
