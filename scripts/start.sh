#!/usr/bin/env bash
# Builds the solution, starts MariaDB with the schema, the SQL Server stand-in and the site, and
# prints the site's address; scripts/stop.sh stops them.
set -euo pipefail
source "$(dirname "$0")/env.sh"
dotnet build "$ROOT/SpaceBuilder.slnx" -nologo -v q
"$ROOT/scripts/db.sh" start
"$ROOT/scripts/site.sh" start
echo "The site is at $SITE_URL"
