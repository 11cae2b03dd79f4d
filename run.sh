#!/usr/bin/env bash
# Builds the stand-ins in stubs/ and the projects, then runs under Mono with working copies of the
# stand-ins' registry seed and printer folder, so that tracked files stay unchanged:
#   bash run.sh                         the firmware download window
#   bash run.sh /P LPT1: /F fw.bin      the firmware download from the command line
#   bash run.sh example LPT1: [bitmap]  the printer library's example
#   bash run.sh test                    every test, on fresh working copies
# The working copies are .run/registry and .run/printers (.run/test for the tests).
set -e
root=$(cd "$(dirname "$0")" && pwd)
make -s -C "$root/stubs"
work=$root/.run
if [ "$1" = test ]; then
    work=$root/.run/test
    rm -rf "$work"
fi
mkdir -p "$work"
[ -d "$work/registry" ] || cp -r "$root/stubs/registry" "$work/registry"
[ -d "$work/printers" ] || cp -r "$root/stubs/printers" "$work/printers"
export MONO_REGISTRY_PATH=$work/registry TTP_PRINTERS=$work/printers
export LD_LIBRARY_PATH=$root/stubs${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
x=()
[ -n "$DISPLAY" ] || x=(xvfb-run -a)

if [ "$1" = test ]; then
    exec "${x[@]}" dotnet test "$root/KioskPrinter.sln"
fi
if [ "$1" = example ]; then
    shift
    dotnet build -v q --nologo "$root/Example"
    exec mono "$root/Example/bin/Debug/net48/Example.exe" "$@"
fi
dotnet build -v q --nologo "$root/FWDownload"
exec "${x[@]}" mono "$root/FWDownload/bin/Debug/net48/FWDownload.exe" "$@"
