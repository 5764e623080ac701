#!/usr/bin/env bash
# Builds the solution and runs every test assembly under mono (inside Xvfb when there is no display).
# Ends with the line "N passed, N failed".
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build FdtContainer.sln -c Debug -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
wrap=""
if [ -z "${DISPLAY:-}" ] && command -v xvfb-run >/dev/null; then wrap="xvfb-run -a"; fi
passed=0; failed=0; status=0
for dll in tests/*/bin/Debug/net48/*.Tests.dll; do
  xml=$(mktemp)
  $wrap mono "$runner" "$dll" -noshadow -xml "$xml" || status=1
  total=$(grep -o '<assembly [^>]*' "$xml" | grep -o ' total="[0-9]*"' | grep -o '[0-9]*')
  fail=$(grep -o '<assembly [^>]*' "$xml" | grep -o ' failed="[0-9]*"' | grep -o '[0-9]*')
  errs=$(grep -o '<assembly [^>]*' "$xml" | grep -o ' errors="[0-9]*"' | grep -o '[0-9]*')
  skip=$(grep -o '<assembly [^>]*' "$xml" | grep -o ' skipped="[0-9]*"' | grep -o '[0-9]*')
  if [ -z "$total" ]; then failed=$((failed + 1)); status=1; continue; fi
  passed=$((passed + total - fail - ${skip:-0})); failed=$((failed + fail + ${errs:-0}))
  rm -f "$xml"
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] && exit $status || exit 1
