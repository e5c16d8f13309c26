#!/usr/bin/env bash
# Lays the built gateway service out the way 019 ServerConfiguration expects (root = parent of the service folder):
#   <root>/Privitix NMEA Service/  the service exe with every DLL of 061 and its parts, WelmeRel.Service.exe.config
#   <root>/IIS/Packages/           the database package files of every part (package XML, module XML, SQL), flat, and the
#                                  PostDbInstallPackages folder GateApplication reads after the loadable scan
#   <root>/IIS/IconLibrary/Icons/  the icon library's built-in category folders (050)
#   <root>/IIS/                    the web site: every part's site/ folder (markup, Web.config, resources) and bin/
#                                  with the DLLs of every part (hosted by build/site.sh)
#   <root>/Deploy/DeployPackages/   where deploy packages (104) are put to be installed: the plug-in parts' own, from
#                                  <part>/Deploy/<Namespace>/<Name>/
# usage: build/layout.sh <root> [--no-build]
# Then start it (MariaDB running: bash build/db-setup.sh):
#   cd "<root>/Privitix NMEA Service" && MONO_IOMAP=all mono-service -l:WelmeRel.Service.exe.lock -d:. WelmeRel.Service.exe
set -euo pipefail
cd "$(dirname "$0")/.."
root=${1:?usage: build/layout.sh <root> [--no-build]}
if [ "${2:-}" != "--no-build" ]; then
  dotnet build WelmeRel.slnx -nologo -v:q
fi
bin=WelmeRel.Service/bin/Debug
[ -f "$bin/WelmeRel.Service.exe" ] || { echo "$bin/WelmeRel.Service.exe is missing: build 080 first" >&2; exit 1; }
svc="$root/Privitix NMEA Service"
mkdir -p "$svc" "$root/IIS/Packages/PostDbInstallPackages" "$root/Deploy/DeployPackages"
cp -a "$bin"/. "$svc"/
# Plug-ins (device drivers and other [Loadable] parts) are found by a scan of the service folder's DLLs:
# the projects listed in build/service-plugins.txt (one .csproj a line) have their DLLs copied in
# (without overwriting the service's own copies of the shared assemblies).
if [ -f build/service-plugins.txt ]; then
  { grep -v '^\s*\(#\|$\)' build/service-plugins.txt || true; } | while read -r proj; do
    cp -an "$(dirname "$proj")/bin/Debug/"*.dll "$svc"/
  done
fi
# 020's ProfilerManager reads Profiler.config from the service's folder (089's: the terminal profiling target).
cp -a WelmeRel.Terminal.Profiler/Profiler.config "$svc"/
# Every part's Packages folder (020, 061 and the parts with tables of their own): the service installs them all.
for pkg in */Packages; do
  cp -a "$pkg"/. "$root/IIS/Packages"/
done
# The plug-in parts' deploy packages (<part>/Deploy/<Namespace>/<Name>/DeployPackage.xml), which SiteAdmin's first-run
# wizard (Install Plugins) or its Deploy Packages content registers and installs through the Deploy service (105).
for d in */Deploy; do
  cp -a "$d"/. "$root/Deploy/DeployPackages"/
done
# The icon library's built-in category folders: 050's IconLibraryActivator reads each one at its install and
# stores the .jpg/.png/.gif files it finds there as the category's icons (no icon files came with the parts).
for cat in Basic_Icons_Colored Basic_Icons_Transparent Basic_Vehicle_Icons Basic_Vehicle_Icons_Small Events; do
  mkdir -p "$root/IIS/IconLibrary/Icons/$cat"
done
# The web site (IIS stand-in: build/site.sh): each part's site/ folder holds its files at their paths under IIS/;
# bin/ takes the DLLs of every part (the service's first, then each project's own output).
mkdir -p "$root/IIS/bin"
for s in */site; do
  cp -a "$s"/. "$root/IIS"/
done
cp -an "$svc"/*.dll "$root/IIS/bin"/
for d in */bin/Debug; do
  cp -an "$d"/*.dll "$root/IIS/bin"/ 2>/dev/null || true
done
sed -i "s|@ROOT@|$(cd "$root" && pwd)|g" "$root/IIS/Web.config"
echo "laid out in $root"
