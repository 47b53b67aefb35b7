#!/usr/bin/env bash
# Tray menu and shell dialogs: a tray host for the program's tray icon (trayer), in whose menu the tests act
# with xdotool in the Xvfb display. Idempotent.
set -euo pipefail
missing=""
for p in trayer; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
