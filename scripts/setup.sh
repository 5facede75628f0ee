#!/usr/bin/env bash
# Installs what the build, the programs and the tests need on this machine (Debian), starts MariaDB,
# creates the database, its user and tables, and puts RTConfig.xml where RTConfig reads it.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v mariadb >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb mariadb-server
fi

if ! mariadb-admin ping >/dev/null 2>&1; then
  service mariadb start
fi

mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS ixrenix;
CREATE USER IF NOT EXISTS 'ixrenix'@'localhost' IDENTIFIED BY 'ixrenix';
CREATE USER IF NOT EXISTS 'ixrenix'@'127.0.0.1' IDENTIFIED BY 'ixrenix';
GRANT ALL ON ixrenix.* TO 'ixrenix'@'localhost';
GRANT ALL ON ixrenix.* TO 'ixrenix'@'127.0.0.1';
SQL
if [ -f IxreNix.DAL/Schema/schema.sql ]; then
  mariadb ixrenix < IxreNix.DAL/Schema/schema.sql
fi

# Mono's CommonApplicationData is /usr/share.
config_dir="/usr/share/IxreNix/HIPAA RealTime Server Admin/Configuration"
mkdir -p "$config_dir" "/usr/share/IxreNix/HIPAA RealTime Server Admin/Logs"
# A copy already there is kept (it holds the licence state) unless the shipped file is newer.
if [ ! -s "$config_dir/RTConfig.xml" ] || [ IxreNix.CoreServerHosts/RTConfig.xml -nt "$config_dir/RTConfig.xml" ]; then
  cp IxreNix.CoreServerHosts/RTConfig.xml "$config_dir/RTConfig.xml"
fi
# The inbox, processed and outbox folders that the shipped RTConfig.xml names.
mkdir -p /var/lib/IxreNix/RealTime/Inbox /var/lib/IxreNix/RealTime/Processed /var/lib/IxreNix/RealTime/Outbox
