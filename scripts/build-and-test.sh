#!/usr/bin/env bash
# The one command of the README: installs what is missing, builds every part, runs every test.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/setup.sh
dotnet build BackEnd.slnx -nologo
MONO_IOMAP=all xvfb-run -a dotnet test tests/IxreNix.Tests/IxreNix.Tests.csproj --no-build
