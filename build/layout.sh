#!/usr/bin/env bash
# Lays the built gateway service out the way 019 ServerConfiguration expects (root = parent of the service folder):
#   <root>/Privitix NMEA Service/  the service exe with every DLL of 061 and its parts, WelmeRel.Service.exe.config
#   <root>/IIS/Packages/           the database package files of every part (package XML, module XML, SQL), flat, and the
#                                  PostDbInstallPackages folder GateApplication reads after the loadable scan
#   <root>/IIS/IconLibrary/Icons/  the icon library's built-in category folders (050)
#   <root>/Deploy/DeployPackages/   where deploy packages (104) are put to be installed
# usage: build/layout.sh <root> [--no-build]
# Then start it (MariaDB running: bash build/db-setup.sh):
#   cd "<root>/Privitix NMEA Service" && MONO_IOMAP=all mono-service -l:<lockfile> -d:. WelmeRel.Service.exe
set -euo pipefail
cd "$(dirname "$0")/.."
root=${1:?usage: build/layout.sh <root> [--no-build]}
if [ "${2:-}" != "--no-build" ]; then
  dotnet build 080_WelmeRelService/WelmeRel.Service.csproj -nologo -v:q
fi
bin=080_WelmeRelService/bin/Debug
[ -f "$bin/WelmeRel.Service.exe" ] || { echo "$bin/WelmeRel.Service.exe is missing: build 080 first" >&2; exit 1; }
svc="$root/Privitix NMEA Service"
mkdir -p "$svc" "$root/IIS/Packages/PostDbInstallPackages" "$root/Deploy/DeployPackages"
cp -a "$bin"/. "$svc"/
# Plug-ins (device drivers and other [Loadable] parts) are found by a scan of the service folder's DLLs:
# the projects listed in build/service-plugins.txt (one .csproj a line) are built and their DLLs copied in
# (without overwriting the service's own copies of the shared assemblies).
if [ -f build/service-plugins.txt ]; then
  { grep -v '^\s*\(#\|$\)' build/service-plugins.txt || true; } | while read -r proj; do
    [ "${2:-}" = "--no-build" ] || dotnet build "$proj" -nologo -v:q
    cp -an "$(dirname "$proj")/bin/Debug/"*.dll "$svc"/
  done
fi
# Every part's Packages folder (020, 061 and the parts with tables of their own): the service installs them all.
for pkg in */Packages; do
  cp -a "$pkg"/. "$root/IIS/Packages"/
done
# The icon library's built-in category folders: 050's IconLibraryActivator reads each one at its install and
# stores the .jpg/.png/.gif files it finds there as the category's icons (no icon files came with the parts).
for cat in Basic_Icons_Colored Basic_Icons_Transparent Basic_Vehicle_Icons Basic_Vehicle_Icons_Small Events; do
  mkdir -p "$root/IIS/IconLibrary/Icons/$cat"
done
echo "laid out in $root"
