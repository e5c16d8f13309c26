#!/usr/bin/env bash
# Starts the local MariaDB (loopback only) when it is not running, and creates the program's database and user.
# usage: build/db-setup.sh [database-name]   (default: welmerel; user welmerel, password welmerel, who may also
# create the test databases welmerel_*)
set -euo pipefail
db=${1:-welmerel}
if ! mysqladmin -uroot ping >/dev/null 2>&1; then
  SUDO=; [ "$(id -u)" = 0 ] || SUDO=sudo
  $SUDO mkdir -p /run/mysqld && $SUDO chown mysql:mysql /run/mysqld 2>/dev/null || true
  ($SUDO mysqld_safe --bind-address=127.0.0.1 --lower-case-table-names=1 >/dev/null 2>&1 &)
  for i in $(seq 1 60); do mysqladmin -uroot ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -uroot <<SQL
CREATE DATABASE IF NOT EXISTS \`$db\` CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'welmerel'@'localhost' IDENTIFIED BY 'welmerel';
CREATE USER IF NOT EXISTS 'welmerel'@'127.0.0.1' IDENTIFIED BY 'welmerel';
GRANT ALL ON \`welmerel%\`.* TO 'welmerel'@'localhost';
GRANT ALL ON \`welmerel%\`.* TO 'welmerel'@'127.0.0.1';
SQL
