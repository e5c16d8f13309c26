#!/usr/bin/env bash
# Stand-in of the Windows host that the server installer (078) inspects and configures, for a run under Mono on
# Debian. It writes, under <dir>, what a Windows machine with IIS 7+, MDAC and the MySQL ODBC driver holds:
#   registry/  Mono's registry (MONO_REGISTRY_PATH): HKLM\SOFTWARE\Microsoft\InetStp (IIS 10), ...\DataAccess (MDAC)
#              and HKLM\SOFTWARE\ODBC\ODBCINST.INI with the driver "MySQL ODBC 5.3 Unicode Driver"
#   odbc/      unixODBC's driver list (ODBCSYSINI) giving that driver name to MariaDB's Connector/ODBC (libmaodbc.so),
#              and its system DSN WelmeRelServer: on Windows the installer's DSN (the name its MySQL page proposes) is
#              the registry key it writes, which the ODBC driver manager reads; unixODBC reads odbc.ini instead, so the
#              DSN is given here with the server, port, database, user and password to be entered on that page
#   Windows/   %windir%: system32\inetsrv\config\applicationHost.config with the Default Web Site, which the IIS
#              configuration stand-in (stubs/Microsoft.Web.Administration) reads and writes
# and, given an installation root, registers the gateway service "Privitix NMEA Service" in that registry as the
# service installer would (HKLM\SYSTEM\CurrentControlSet\Services\<name>, ImagePath = its program), for the service
# control manager stand-in (stubs/WindowsHost/ServiceProcess) that the SysMonitor's restarter controls it through;
# it prints the environment to run the installer, or the SysMonitor, with.
# usage: stubs/WindowsHost/prepare.sh <dir> [server port database user password [root]]   (default 127.0.0.1 3306
#        WelmeRelServer welmerel welmerel)
set -euo pipefail
dir=$(mkdir -p "${1:?usage: prepare.sh <dir>}" && cd "$1" && pwd)
reg="$dir/registry/LocalMachine/software"
driver=$(find /usr/lib /usr/local/lib -name libmaodbc.so 2>/dev/null | head -1)
values() { mkdir -p "$1"; { echo "<values>"; cat; echo "</values>"; } > "$1/values.xml"; }
values "$reg/microsoft/inetstp" <<XML
<value name="MajorVersion" type="int">10</value>
<value name="MinorVersion" type="int">0</value>
<value name="ProductString" type="string">Internet Information Services 10.0</value>
<value name="PathWWWRoot" type="string">$dir/inetpub/wwwroot</value>
XML
values "$reg/microsoft/dataaccess" <<XML
<value name="FullInstallVer" type="string">6.3.9600.16384</value>
XML
values "$reg/odbc/odbcinst.ini/odbc drivers" <<XML
<value name="MySQL ODBC 5.3 Unicode Driver" type="string">Installed</value>
XML
values "$reg/odbc/odbcinst.ini/mysql odbc 5.3 unicode driver" <<XML
<value name="Driver" type="string">$driver</value>
<value name="DriverODBCVer" type="string">05.03.00</value>
XML
[ -z "${7:-}" ] || values "$dir/registry/LocalMachine/system/currentcontrolset/services/privitix nmea service" <<XML
<value name="ImagePath" type="string">$(cd "$7" && pwd)/Privitix NMEA Service/WelmeRel.Service.exe</value>
XML
mkdir -p "$dir/odbc" "$dir/inetpub/wwwroot" "$dir/Windows/system32/inetsrv/config"
printf '[MySQL ODBC 5.3 Unicode Driver]\nDriver=%s\nDescription=MariaDB Connector/ODBC as the MySQL ODBC driver\n' "$driver" > "$dir/odbc/odbcinst.ini"
printf '[WelmeRelServer]\nDriver=MySQL ODBC 5.3 Unicode Driver\nServer=%s\nPort=%s\nDatabase=%s\nUser=%s\nPassword=%s\n' \
  "${2:-127.0.0.1}" "${3:-3306}" "${4:-WelmeRelServer}" "${5:-welmerel}" "${6:-welmerel}" > "$dir/odbc/odbc.ini"
cat > "$dir/Windows/system32/inetsrv/config/applicationHost.config" <<XML
<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <system.applicationHost>
    <applicationPools>
      <add name="DefaultAppPool" />
    </applicationPools>
    <sites>
      <site name="Default Web Site" id="1" serverAutoStart="true">
        <application path="/" applicationPool="DefaultAppPool">
          <virtualDirectory path="/" physicalPath="$dir/inetpub/wwwroot" />
        </application>
        <bindings>
          <binding protocol="http" bindingInformation="*:80:" />
        </bindings>
      </site>
    </sites>
  </system.applicationHost>
</configuration>
XML
echo "MONO_REGISTRY_PATH=$dir/registry ODBCSYSINI=$dir/odbc windir=$dir/Windows"
