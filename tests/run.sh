#!/usr/bin/env bash
# The test command: builds, then runs the tests one class a process. Each class starts the game as a new launch of the
# app does: the game's static state (settings, loaded bundles, the chat client, the call queue) lives as long as the
# process, as it does on a device, so one class's leftovers never reach another. Prints "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/Game.Tests.csproj -v q -nologo || { echo "0 passed, 1 failed"; exit 1; }
passed=0; failed=0
classes=$(grep -ho "^public class [A-Za-z]*Tests" tests/*.cs | awk '{print $3}' | sort -u)
for class in $classes; do
  # the filter matches a part of a name: a class whose name ends in this one's (ShopUnitsTests, UnitsTests) is left out
  others=$(for o in $classes; do [[ "$o" != "$class" && "$o" == *"$class" ]] && printf '&FullyQualifiedName!~%s.' "$o"; done)
  out=$(dotnet test tests/Game.Tests.csproj --no-build --nologo --blame-hang-timeout 180s --filter "FullyQualifiedName~$class.$others" 2>&1)
  line=$(echo "$out" | grep -E "^(Passed|Failed)!" | tail -1)
  echo "$out" | grep -E "^\s+Failed |Error Message|^   [A-Za-z]|aborted" | head -40
  p=$(echo "$line" | sed -nE 's/.*Passed: *([0-9]+).*/\1/p')
  f=$(echo "$line" | sed -nE 's/.*Failed: *([0-9]+).*/\1/p')
  [ -z "$line" ] && f=1
  echo "$class: ${p:-0} passed, ${f:-0} failed"
  passed=$((passed + ${p:-0})); failed=$((failed + ${f:-0}))
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
