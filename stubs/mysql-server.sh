#!/usr/bin/env bash
# Stand-in for the MySQL 5 server the product talks to on Windows: Debian's MariaDB 10.11,
# prepared so that DBConnect's given statements run unchanged. Safe to run again.
# Setting: SECURITY_DB_ROOT_PASSWORD, root's password for TCP logins (CreateMysqlUser's argument).
set -eu
ROOT_PASSWORD="${SECURITY_DB_ROOT_PASSWORD:-root_pass}"

# Windows' MySQL compares table names without case (DeleteEventlogger reads "eventlogger");
# this must be in place before the first start creates any database.
conf=/etc/mysql/mariadb.conf.d/99-security.cnf
if [ ! -f "$conf" ]; then
    printf '[mysqld]\nlower_case_table_names=1\n' > "$conf"
fi

if ! mysqladmin --protocol=socket -uroot ping >/dev/null 2>&1; then
    service mariadb start
fi

# Root logs in over TCP with a password, and keeps the unix socket for this script.
mysql --protocol=socket -uroot -e "ALTER USER root@localhost IDENTIFIED VIA unix_socket OR mysql_native_password USING PASSWORD('$ROOT_PASSWORD')"

# MariaDB's mysql.user is a view that "update mysql.user set password=..." cannot change:
# put it aside and leave a plain table in its place. Accounts stay in mysql.global_priv.
if [ "$(mysql --protocol=socket -uroot -N -e "select table_type from information_schema.tables where table_schema='mysql' and table_name='user'")" = "VIEW" ]; then
    mysql --protocol=socket -uroot mysql -e "rename table user to user_view; create table user (Host char(255), User char(128), Password varchar(255)); insert into user values ('localhost', 'root', '')"
fi
