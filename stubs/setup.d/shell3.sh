#!/usr/bin/env bash
# Tray menu and shell dialogs (issue 3): a tray host for the program's tray icon (trayer) and xdotool, which the
# tests use to act on the running program's windows and tray menu in the Xvfb display. Idempotent.
set -euo pipefail
missing=""
for p in xdotool trayer; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
