#!/usr/bin/env bash
# Gives the program a printer for File → Print / Print Preview: starts the CUPS scheduler when it
# is not running (no systemd here) and adds the cups-pdf printer "PDF" as the default when absent.
# Printed pages land as PDF files in ~/PDF of the printing user (/root/PDF for root).
set -euo pipefail
command -v cupsd >/dev/null || exit 0
if ! lpstat -r 2>/dev/null | grep -q "is running"; then
	mkdir -p /run/cups
	cupsd
	for _ in $(seq 50); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.1; done
fi
if ! lpstat -p PDF >/dev/null 2>&1; then
	lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
fi
[ "$(lpstat -d 2>/dev/null)" = "system default destination: PDF" ] || lpadmin -d PDF
