#!/usr/bin/env bash
# Builds the site, the tests and the stand-ins, then runs the tests under mono (xunit's console runner).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -nologo -v q
bash stubs/build.sh
export MONO_IOMAP=all ODBCSYSINI=$PWD/stubs/build PATH=$PWD/stubs:$PATH
log=$(mktemp)
set +e
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll "$@" | tee "$log"
status=${PIPESTATUS[0]}
set -e
grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$log" | tr -dc '0-9 \n' |
    { read -r total errors failed skipped; echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"; }
rm -f "$log"
exit "$status"
