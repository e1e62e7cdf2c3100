#!/usr/bin/env bash
# Builds the solution, starts MariaDB with the schema, the SQL Server stand-in and the site, runs
# every test on Mono and stops what it started; prints "N passed, N failed" and fails when a test fails.
set -euo pipefail
source "$(dirname "$0")/env.sh"
mkdir -p "$RUN"
dotnet build "$ROOT/SpaceBuilder.slnx" -nologo -v q
trap '"$ROOT/scripts/site.sh" stop; "$ROOT/scripts/db.sh" stop' EXIT
"$ROOT/scripts/db.sh" start
"$ROOT/scripts/site.sh" start
export SITE_URL
# Outside ASP.NET the tests' site root is tests/bin: its Uploads are the running site's, so that
# files stored by a test are the ones the site's services see; both start empty, as the database.
rm -rf "$ROOT/web/Uploads" "$ROOT/tests/bin/Uploads" && mkdir -p "$ROOT/web/Uploads" && ln -s "$ROOT/web/Uploads" "$ROOT/tests/bin/Uploads"
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
status=0
mono "$runner" "$ROOT/tests/bin/SpaceBuilder.Tests.dll" -noshadow -xml "$RUN/tests.xml" || status=$?
python3 - "$RUN/tests.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
runs = ET.parse(sys.argv[1]).getroot().findall("assembly")
total = sum(int(a.get("total")) for a in runs)
failed = sum(int(a.get("failed")) + int(a.get("errors", 0)) for a in runs)
skipped = sum(int(a.get("skipped")) for a in runs)
print(f"{total - failed - skipped} passed, {failed} failed, {skipped} skipped")
PY
exit $status
