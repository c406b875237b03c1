#!/usr/bin/env bash
# Stand-in for `playwright install`, whose browser download can't be had here: links Debian's chromium
# where Microsoft.Playwright looks for its headless shell. Run it after `dotnet restore src`.
set -euo pipefail
version=$(sed -n 's/.*"Microsoft.Playwright" Version="\([^"]*\)".*/\1/p' "$(dirname "$0")/../src/PdfConverter.csproj")
browsers="${NUGET_PACKAGES:-$HOME/.nuget/packages}/microsoft.playwright/$version/.playwright/package/browsers.json"
revision=$(grep -A1 '"chromium-headless-shell"' "$browsers" | sed -n 's/.*"revision": "\(.*\)".*/\1/p')
[ "$(uname -m)" = aarch64 ] && platform=linux-arm64 || platform=linux64
folder="${PLAYWRIGHT_BROWSERS_PATH:-$HOME/.cache/ms-playwright}/chromium_headless_shell-$revision/chrome-headless-shell-$platform"
mkdir -p "$folder"
ln -sf /usr/bin/chromium "$folder/chrome-headless-shell"
echo "linked /usr/bin/chromium at $folder/chrome-headless-shell"
