#!/usr/bin/env bash
# Builds the stand-ins in stubs/: the winspool.drv stand-in into stubs/winspool/bin/libwinspool.drv.so
# and the panel server stand-in into stubs/PanelServer/bin/out/PanelServer.dll.
set -e
cd "$(dirname "$0")"
mkdir -p winspool/bin
gcc -shared -fPIC -O2 -Wall -o winspool/bin/libwinspool.drv.so winspool/winspool.c
dotnet build PanelServer -o PanelServer/bin/out
