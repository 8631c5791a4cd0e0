#!/usr/bin/env bash
# Makes the test root (stand-in for the maker's) a trusted root of this machine, so that
# Authenticode signatures made with codesign.crt verify.
set -euo pipefail
cp "$(dirname "$0")/root.crt" /usr/local/share/ca-certificates/torritix-test-root.crt
update-ca-certificates >/dev/null
