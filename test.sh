#!/usr/bin/env bash
# Builds the solution and runs the xunit tests under Mono (on Xvfb when there is no display).
# Prints a closing line "N passed, N failed".
set -eo pipefail
cd "$(dirname "$0")"
dotnet build Garrilin.sln -nologo -v q -clp:ErrorsOnly
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
if [ -z "${DISPLAY:-}" ]; then
	Xvfb :97 -screen 0 1280x1024x24 >/dev/null 2>&1 &
	xvfb=$!
	trap 'kill $xvfb 2>/dev/null' EXIT
	export DISPLAY=:97
	sleep 1
fi
export MONO_IOMAP=all
out=bin
result="$out/TestResults.xml"
rm -f "$result"
set +e
mono "$runner" "$out/Garrilin.Tests.dll" -noshadow -parallel none -xml "$result" "$@"
set -e
if [ -f "$result" ]; then
	passed=$(grep -o 'result="Pass"' "$result" | wc -l || true)
	failed=$(grep -o 'result="Fail"' "$result" | wc -l || true)
	echo "$passed passed, $failed failed"
	[ "$failed" -eq 0 ] && [ "$passed" -gt 0 ] && exit 0
fi
exit 1
