#!/usr/bin/env bash
# Builds the solution, starts the site and prints its address; scripts/stop.sh stops it.
set -euo pipefail
source "$(dirname "$0")/env.sh"
dotnet build "$ROOT/SpaceBuilder.slnx" -nologo -v q
"$ROOT/scripts/site.sh" start
echo "The site is at $SITE_URL"
