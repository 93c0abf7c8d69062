#!/bin/bash
# Builds the whole solution and runs every test assembly under Mono with the xunit console runner.
# Prints a closing line "N passed, N failed"; exits non-zero on any build or test failure.
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

# The tests use the local PostgreSQL 15 (Debian's cluster "15 main") and the database that schema/create-db.sh makes.
if ! pg_lsclusters -h 2>/dev/null | grep -q online; then
    pg_ctlcluster 15 main start || exit 1
fi
sh schema/create-db.sh || exit 1
# The AD tests (workplace.server.usermodule) use a local slapd standing in for Active Directory (stubs/AccountManagement).
bash stubs/AccountManagement/setup-slapd.sh || exit 1

dotnet build Backend.sln -c Release -nologo -clp:ErrorsOnly || exit 1

packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
results=$(mktemp -d)
status=0
for dll in tests/*/bin/Release/*.Tests.dll; do
    name=$(basename "$dll" .dll)
    mono "$runner" "$dll" -noshadow -xml "$results/$name.xml" || status=1
done
python3 - "$results" <<'PY' || status=1
import glob, sys, xml.etree.ElementTree as ET
passed = failed = skipped = 0
for f in glob.glob(sys.argv[1] + "/*.xml"):
    for a in ET.parse(f).getroot().iter("assembly"):
        passed += int(a.get("passed", 0))
        failed += int(a.get("failed", 0)) + int(a.get("errors", 0))
        skipped += int(a.get("skipped", 0))
print("%d passed, %d failed, %d skipped" % (passed, failed, skipped))
sys.exit(1 if failed or not passed else 0)
PY
exit $status
