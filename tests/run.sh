#!/usr/bin/env bash
# Builds the HDT with its stand-ins and runs the tests under Mono, installing what a fresh Debian
# machine lacks. Usage: bash tests/run.sh
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/install.sh
bash scripts/printer.sh
bash db/setup.sh
dotnet build tests/HDT.Tests -c Release -nologo -v q
out=tests/HDT.Tests/bin/Release/net48
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
set +e
MONO_IOMAP=all LD_LIBRARY_PATH="$PWD/bin/Release/net48:${LD_LIBRARY_PATH:-}" \
	timeout 1800 xvfb-run -a mono "$runner" "$out/HDT.Tests.dll" -parallel none -noshadow 2>&1 | tee /tmp/hdt-tests.log
rc=${PIPESTATUS[0]}
set -e
total=$(grep -oP 'Total: \K[0-9]+' /tmp/hdt-tests.log | tail -1)
failed=$(( $(grep -oP 'Failed: \K[0-9]+' /tmp/hdt-tests.log | tail -1) + $(grep -oP 'Errors: \K[0-9]+' /tmp/hdt-tests.log | tail -1) ))
echo "$((total - failed)) passed, $failed failed"
exit $rc
