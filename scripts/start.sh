#!/usr/bin/env bash
# Builds and starts the HDT on the stand-in target: installs what is missing, (re)loads the
# database, builds HDTApplication.csproj and runs the program under Mono (under Xvfb when there
# is no display). Arguments go to the program, e.g. a layout file: bash scripts/start.sh my.hdtcfg
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/install.sh
bash scripts/printer.sh
bash db/setup.sh
dotnet build HDTApplication.csproj -c Release -nologo -v q
cd bin/Release/net48
if [ -z "${DISPLAY:-}" ]; then
	MONO_IOMAP=all exec xvfb-run -a -s "-screen 0 1280x1024x24" mono HDTApplication.exe "$@"
else
	MONO_IOMAP=all exec mono HDTApplication.exe "$@"
fi
