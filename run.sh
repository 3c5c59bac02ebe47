#!/usr/bin/env bash
# Starts one of the programs under Mono: bash run.sh Garrilin|GarrilinRemote|ErrorReporting [args]
# Builds first when needed, starts the stand-ins the program needs, and runs it on Xvfb when
# there is no display.
set -eo pipefail
cd "$(dirname "$0")"
program=${1:?usage: bash run.sh Garrilin|GarrilinRemote|ErrorReporting [args]}
shift
case "$program" in
	Garrilin|GarrilinRemote|ErrorReporting) ;;
	*) echo "unknown program: $program" >&2; exit 2 ;;
esac
if [ ! -f "bin/$program.exe" ]; then
	dotnet build Garrilin.sln -nologo -v q -clp:ErrorsOnly
fi
if [ -z "${DISPLAY:-}" ]; then
	Xvfb :98 -screen 0 1280x1024x24 >/dev/null 2>&1 &
	export DISPLAY=:98
	sleep 1
fi
if [ "$program" = ErrorReporting ] && ! (exec 3<>/dev/tcp/127.0.0.1/8765) 2>/dev/null; then
	# The report server stand-in keeps what it receives in bin/reports.
	python3 stubs/ReportServer/report_server.py bin/reports 8765 &
	sleep 1
fi
export MONO_IOMAP=all
exec mono "bin/$program.exe" "$@"
