#!/usr/bin/env bash
# Stand-in for the Revit host process, for starting the add-in on this machine.
# Usage: bash stubs/Host/start.sh <search|batch|import> [ifcFile]
# Builds the solution and runs the host stand-in with the add-in's manifest. search and batch also
# run the web service stand-in on samples/items. import opens the add-in's file dialog: with no
# DISPLAY, the file (default samples/library.ifc) is chosen in it with xdotool on an Xvfb display.
set -euo pipefail
mode=${1:-}
case "$mode" in
    search|batch|import) ;;
    *) echo "usage: bash stubs/Host/start.sh <search|batch|import> [ifcFile]" >&2; exit 1 ;;
esac
file=$(realpath -e "${2:-$(dirname "$0")/../../samples/library.ifc}")
cd "$(dirname "$0")/../.."

build=$(dotnet build VERTEX.slnx -nologo -v q 2>&1) || { echo "$build" >&2; exit 1; }
addin=VERTEX_REVIT_Addin/bin/Debug/net48
cp stubs/Service/vertex_config.json "$addin/"
host=(mono stubs/Host/bin/Debug/net48/RevitHost.exe "$addin/VERTEX_REVIT_Addin.addin" "$mode")

# The add-in's temp folders (velvaRix, VERTEX) for this run only, away from other runs and tests.
export TMPDIR=$(mktemp -d)
tmp=$TMPDIR/host.tmp    # the service's log, or the Xvfb display number
started=()    # background processes, stopped on exit (Ctrl+C included)
trap 'kill "${started[@]}" 2> /dev/null; rm -rf "$TMPDIR"' EXIT
trap 'exit 130' INT TERM

if [ "$mode" != import ]; then
    mono stubs/Service/bin/Debug/net48/VertexService.exe samples/items > "$tmp" 2>&1 &
    started+=($!)
    until grep -qs listening "$tmp"; do
        kill -0 $! 2> /dev/null || { cat "$tmp" >&2; exit 1; }
        sleep 0.2
    done
    head -1 "$tmp"
fi

# As a person would: wait for the file dialog, type the file's path into it, press Return.
choose_file() {
    local dialog
    dialog=$(xdotool search --sync --maxdepth 1 --onlyvisible --name '^Open$')
    sleep 1
    xdotool windowfocus --sync "$dialog" type --delay 20 "$1"
    xdotool key --window "$dialog" Return
}

if [ -n "${DISPLAY:-}" ]; then
    "${host[@]}"    # on the person's display: they use the dialogs
elif [ "$mode" != import ]; then
    xvfb-run -a "${host[@]}"
else
    command -v xdotool > /dev/null || (apt-get update -qq && apt-get install -y xdotool) > /dev/null
    Xvfb -displayfd 3 -nolisten tcp 3> "$tmp" 2> /dev/null &    # writes its display number when ready
    started+=($!)
    until [ -s "$tmp" ]; do
        kill -0 $! 2> /dev/null || exit 1
        sleep 0.1
    done
    export DISPLAY=:$(cat "$tmp")
    choose_file "$file" &
    started+=($!)
    "${host[@]}"
fi
