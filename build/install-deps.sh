#!/usr/bin/env bash
# Installs what the build, the tests and the hosts need (Debian packages), when they are missing.
set -euo pipefail
need=()
command -v mono >/dev/null 2>&1 || need+=(mono-complete)
command -v mono-service >/dev/null 2>&1 || need+=(mono-complete)
command -v mysqld_safe >/dev/null 2>&1 || need+=(mariadb-server)
odbcinst -q -d -n "MariaDB Unicode" >/dev/null 2>&1 || need+=(odbc-mariadb)
command -v odbcinst >/dev/null 2>&1 || need+=(unixodbc)
command -v nginx >/dev/null 2>&1 || need+=(nginx-light)
command -v fastcgi-mono-server4 >/dev/null 2>&1 || need+=(mono-fastcgi-server4)
command -v Xvfb >/dev/null 2>&1 || need+=(xvfb)
command -v curl >/dev/null 2>&1 || need+=(curl)
[ -f /usr/share/zoneinfo/zone.tab ] || need+=(tzdata)
# The local SMTP server that receives the notification mails (README: "Mail")
/usr/bin/python3 -c "import aiosmtpd" >/dev/null 2>&1 || need+=(python3-aiosmtpd)
# The local POP3 server that the POP message provider polls (README: "Mail")
[ -x /usr/lib/dovecot/pop3 ] || need+=(dovecot-pop3d)
# pdftotext: the reporting test reads a rendered PDF report's text
command -v pdftotext >/dev/null 2>&1 || need+=(poppler-utils)
if [ ${#need[@]} -gt 0 ]; then
  SUDO=; [ "$(id -u)" = 0 ] || SUDO=sudo
  export DEBIAN_FRONTEND=noninteractive
  $SUDO apt-get update -q
  $SUDO apt-get install -y -q --no-install-recommends "${need[@]}" ca-certificates-mono
fi
