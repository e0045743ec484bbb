#!/usr/bin/env bash
# Builds src/, stubs/, the start program and the tests, then runs the tests under mono inside a virtual display.
# Ends with the line "N passed, N failed".
set -o pipefail
cd "$(dirname "$0")/.."
dotnet build example/ImportHost/ImportHost.csproj -nologo -v q || exit 1
dotnet build tests/Import.Tests/Import.Tests.csproj -nologo -v q || exit 1
out=tests/Import.Tests/bin/Debug/net48
log=$(mktemp)
xvfb-run -a mono "$out/xunit.console.exe" "$out/Import.Tests.dll" -noshadow -parallel none 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
line=$(grep -E "Total: [0-9]+" "$log" | tail -1)
total=$(echo "$line" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$line" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
skipped=$(echo "$line" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
echo "$((total - failed - skipped)) passed, ${failed:-0} failed"
exit $rc
