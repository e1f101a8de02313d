#!/usr/bin/env bash
# Builds everything (with the native stand-ins) and runs all tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build SyncPhoto.sln -c Release
RUNNER="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
mkdir -p tests/TestResults
mono "$RUNNER" tests/*/bin/Release/net48/*.Tests.dll -parallel none -noshadow -xml tests/TestResults/results.xml
python3 - <<'PY'
import xml.etree.ElementTree as ET
r = ET.parse('tests/TestResults/results.xml').getroot().findall('assembly')
print('%d passed, %d failed, %d skipped' % tuple(sum(int(a.get(k)) for a in r) for k in ('passed', 'failed', 'skipped')))
PY
