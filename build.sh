#!/usr/bin/env bash
# Builds the site (src/bin) and the stand-ins (stubs/bin).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Site.csproj -nologo -v q
dotnet build stubs/Stubs.csproj -nologo -v q
