#!/usr/bin/env bash
# Builds the program and its stand-ins, lays out the stand-in machine in ./machine (made on the
# first start and kept after), and opens the window under Mono. log.txt lands in the current folder.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
dotnet build "$root/KSUninstaller.slnx" -nologo -v q
machine=$root/machine
windir=$machine/Windows
registry=$machine/registry/LocalMachine
mkdir -p "$windir/sysnative/drivers" "$windir/system32" "$machine/Program Files/WindowsApps" \
    "$registry/software/microsoft/windows/currentversion/uninstall" \
    "$registry/system/currentcontrolset/services"
touch "$windir/sysnative/DriverStore.txt"
for tool in pnputil sc netcfg MsiExec; do
    cp "$root/stubs/$tool/bin/Debug/net48/$tool.exe" "$windir/sysnative/"
done
install -m 755 "$root/stubs/MsiExec/MsiExec.sh" "$windir/system32/MsiExec.exe"
export WINDIR=$windir MONO_IOMAP=all MONO_REGISTRY_PATH=$machine/registry PATH=$windir/system32:$PATH
program=$root/src/bin/Debug/net48/KSUninstaller.exe
if [ -n "${DISPLAY:-}" ]; then
    exec mono "$program"
else
    exec xvfb-run -a mono "$program"
fi
