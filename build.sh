#!/usr/bin/env bash
# Builds the site (src/bin) and the stand-ins (stubs/bin).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Site.csproj -nologo -v q
dotnet build stubs/Stubs.csproj -nologo -v q
npm install --no-audit --no-fund --loglevel=error
rm -rf src/js/tinymce && mkdir -p src/js && cp -r node_modules/tinymce src/js/tinymce
