#!/usr/bin/env bash
# Builds the library and runs its tests: installs what the tests need from Debian, then dotnet test.
set -euo pipefail
cd "$(dirname "$0")/.."
export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq libgdiplus >/dev/null
dotnet test tests --nologo
