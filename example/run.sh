#!/usr/bin/env bash
# Starts the example program under Mono: bash example/run.sh [file.sdf [projectName]] [/name value ...]
# Builds it first when needed; without a display it runs inside Xvfb (with a window manager when one is installed).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
exe="$here/bin/Debug/net48/FdtContainer.Example.exe"
[ -f "$exe" ] || dotnet build "$here/FdtContainer.Example.csproj" -nologo -v q
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a -s "-screen 0 1024x768x24" bash -c 'command -v openbox >/dev/null && { openbox & sleep 1; }; mono "$0" "$@"' "$exe" "$@"
fi
exec mono "$exe" "$@"
