#!/usr/bin/env bash
# Builds the solution and runs every test. Needs socat (the serial tests use a pty pair).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet test CalsaTo.slnx
