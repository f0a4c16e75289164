#!/usr/bin/env bash
# Builds everything, starts MariaDB and the licence-server stand-in, and runs all the tests.
set -euo pipefail
cd "$(dirname "$0")"

export MONO_IOMAP=all
export MONO_EVENTLOG_TYPE="local:$PWD/tests/bin/eventlog"
dotnet build Common.sln

# MariaDB on 127.0.0.1 plays the MySQL and the Oracle servers.
mysqladmin ping --silent 2>/dev/null || service mariadb start
mysql -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS adbc_test;
CREATE USER IF NOT EXISTS 'adbc'@'%' IDENTIFIED BY 'adbc-test-password';
GRANT ALL PRIVILEGES ON adbc_test.* TO 'adbc'@'%';
DROP TABLE IF EXISTS adbc_test.contacts;
CREATE TABLE adbc_test.contacts (name VARCHAR(100), mail VARCHAR(100), manager VARCHAR(200));
INSERT INTO adbc_test.contacts VALUES ('Ann Lee', 'ann@example.org', NULL), ('Bob Lee', 'bob@example.org', 'CN=Ann Lee');
SQL
export ADBC_MYSQL="Server=127.0.0.1;Port=3306;Database=adbc_test;User Id=adbc;Password=adbc-test-password"
export ADBC_ORACLE="Data Source=127.0.0.1;User Id=adbc;Password=adbc-test-password"

# The licence-server stand-in, at the address that tests/App.config names.
mono stubs/LicenseServer/bin/Debug/net48/LicenseServer.exe 18765 &
license_server=$!
trap 'kill $license_server 2>/dev/null || true' EXIT

dotnet test Common.sln --no-build
