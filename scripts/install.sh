#!/usr/bin/env bash
# Installs the Debian packages the HDT needs to build, run and test on this machine.
set -euo pipefail
need=()
for p in mono-complete xvfb xauth mariadb-server unixodbc odbc-mariadb libcapstone-dev libperl-dev gcc make cups printer-driver-cups-pdf; do
	dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if [ ${#need[@]} -gt 0 ]; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
