#!/usr/bin/env bash
# Installs the Debian packages the HDT needs to build, run and test on this machine.
set -euo pipefail
need=()
for p in mono-complete xvfb xauth mariadb-server unixodbc odbc-mariadb libcapstone-dev libperl-dev gcc make cups printer-driver-cups-pdf fonts-liberation; do
	dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if [ ${#need[@]} -gt 0 ]; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
# The forms' "Microsoft Sans Serif" 8.25 pt: Liberation Sans has its metrics (DejaVu Sans, the
# default, is too tall for the 20-pixel buttons and Mono then draws no text on them).
conf=/etc/fonts/conf.d/30-hdt-microsoft-sans-serif.conf
if [ ! -f "$conf" ]; then
	cat >"$conf" <<'EOF'
<?xml version="1.0"?>
<!DOCTYPE fontconfig SYSTEM "fonts.dtd">
<fontconfig>
	<alias binding="same">
		<family>Microsoft Sans Serif</family>
		<prefer><family>Liberation Sans</family></prefer>
	</alias>
</fontconfig>
EOF
	fc-cache -f >/dev/null 2>&1 || true
fi
