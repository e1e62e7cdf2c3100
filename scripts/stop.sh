#!/usr/bin/env bash
# Stops what scripts/start.sh started.
set -euo pipefail
"$(dirname "$0")/site.sh" stop
"$(dirname "$0")/db.sh" stop
