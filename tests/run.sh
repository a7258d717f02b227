#!/usr/bin/env bash
# Builds every program and the tests, runs the tests under Mono, and closes with "N passed, N failed".
set -eo pipefail
cd "$(dirname "$0")/.."
for p in PcapReplay/PcapReplay.csproj ReplayController/ReplayController.csproj examples/ModHost/ModHost.csproj tests/Tests.csproj; do
  dotnet build "$p" -nologo -v q
done
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
cd tests/bin/Tests/Debug/net48
set +e
MONO_IOMAP=all mono "$runner" Tests.dll -noshadow | tee /tmp/xunit-summary.txt
rc=${PIPESTATUS[0]}
set -e
line=$(grep -E "Total: [0-9]+" /tmp/xunit-summary.txt | tail -1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$line")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$line")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$line")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$line")
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
exit $rc
