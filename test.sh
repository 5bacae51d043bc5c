#!/usr/bin/env bash
# Builds the whole solution and runs every test project; the last line sums up the runs.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build Parts.sln -c Release || exit 1

passed=0; failed=0; status=0
count() { # adds up "Passed: N" / "Failed: N" from dotnet test, "Total: N, Errors: E, Failed: F" from xunit.console
    local log=$1
    passed=$((passed + $(grep -oE "Passed: +[0-9]+" "$log" | awk '{s+=$2} END {print s+0}')))
    failed=$((failed + $(grep -oE "Failed: +[0-9]+," "$log" | awk '{s+=$2} END {print s+0}')))
    passed=$((passed + $(grep -oE "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" "$log" | tr -d , | awk '{s+=$2-$6-$8} END {print s+0}')))
}

# net10.0-windows test projects run under dotnet test.
for proj in tests/RentaVel.Tests tests/Helpers.Tests; do
    dotnet test "$proj" -c Release --no-build 2>&1 | tee /tmp/test-run.log; [ "${PIPESTATUS[0]}" = 0 ] || status=1
    count /tmp/test-run.log
done

# net48 test projects run under Mono with the xunit console runner (dotnet test has no net48 host here).
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
for dll in tests/CameraControl.Tests/bin/Release/net48/CameraControl.Tests.dll; do
    xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" "$dll" 2>&1 | tee /tmp/test-run.log; [ "${PIPESTATUS[0]}" = 0 ] || status=1
    count /tmp/test-run.log
done

echo "Tests: $passed passed, $failed failed"
exit $status
