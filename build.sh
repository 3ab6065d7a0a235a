#!/usr/bin/env bash
# Builds the installer (run/, pointed at the stand-in server on 127.0.0.1:8765), the stand-ins of stubs/
# (stubs/out/) and the tests; `bash build.sh test` then runs the tests (they need a DISPLAY: see README.md).
set -euo pipefail
cd "$(dirname "$0")"

dotnet build tests/MCModHandler_Installer.Tests.csproj -c Release -nologo -v q

rm -rf run stubs/out
cp -r src/bin/Release/net48 run
sed -i 's#https://downloads.example#http://127.0.0.1:8765#' run/MCModHandler_Installer.exe.config
gcc -shared -fPIC -o run/libshell32.so stubs/shell32.c

mkdir -p stubs/out
mcs -out:stubs/out/FileSplitTools.exe stubs/FileSplitTools.cs -r:System.IO.Compression.dll -r:System.IO.Compression.FileSystem.dll -r:System.Web.Extensions.dll
cp -r stubs/sample stubs/out/sample
mcs -out:stubs/out/sample/MCModHandler.exe stubs/MCModHandler.cs
mkdir -p stubs/out/sample/Libraries
head -c 2500000 /dev/urandom > stubs/out/sample/Libraries/Big.bin
python3 stubs/make_server.py stubs/out/sample stubs/out/FileSplitTools.exe stubs/out/www

if [ "${1:-}" = test ]; then
    packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
    mono "$packages"xunit.runner.console/2.9.3/tools/net472/xunit.console.exe tests/bin/Release/net48/MCModHandler_Installer.Tests.dll -parallel none
fi
