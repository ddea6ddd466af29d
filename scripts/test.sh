#!/usr/bin/env bash
# Installs what is missing, builds, starts the site and runs the HTTP tests against it.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/start.sh
python3 -m unittest discover -s tests -v
