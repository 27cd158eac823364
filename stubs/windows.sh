#!/bin/sh
# Stand-in for the Windows machine the installer runs on (not Windows): runs the command it is
# given in the current folder, as on Windows, with
# - MONO_IOMAP=all, so a backslash in a path is a folder separator;
# - this folder first on PATH, so regsvr32.exe finds its stand-in here;
# - MONO_REGISTRY_PATH (default ./registry) for the registry, whose LocalMachine holds the key
#   Software\Microsoft\Windows\CurrentVersion\Run, as on every Windows machine;
# - a folder c: in the current folder standing for C:\ (install.txt and uninstall.txt land there).
# A folder named "c:\Program Files (x86)" in the current folder makes it a 64-bit machine.
stubs=$(cd "$(dirname "$0")" && pwd)
export MONO_IOMAP=all
export PATH="$stubs:$PATH"
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$PWD/registry}"
mkdir -p c: "$MONO_REGISTRY_PATH/LocalMachine/software/microsoft/windows/currentversion/run"
exec "$@"
