#!/bin/sh
# Laid out as %WINDIR%\system32\MsiExec.exe, on PATH: Mono's shell start hands a managed exe's bare
# name to mono, which can't find it, but runs a script; this one runs the managed stand-in.
exec mono "$WINDIR/sysnative/MsiExec.exe" "$@"
