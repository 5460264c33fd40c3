#!/usr/bin/env bash
# Builds the library and runs its tests: installs what the tests need from Debian, starts the stand-ins
# and servers on 127.0.0.1, runs dotnet test, and stops what it started.
set -euo pipefail
cd "$(dirname "$0")/.."
export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq libgdiplus dovecot-imapd dovecot-lmtpd opensmtpd mariadb-server >/dev/null

run=$(mktemp -d)
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true; rm -rf "$run"' EXIT
wait_port() { for _ in $(seq 1 120); do (echo >/dev/tcp/127.0.0.1/"$1") 2>/dev/null && return 0; sleep 0.5; done; echo "port $1 did not open" >&2; return 1; }

# stubs/WebServices: the IP lookup and Graph API stand-in
export PELVONIA_USER_TOKEN="user-$RANDOM$RANDOM"
export PELVONIA_WEB_SERVICES=http://127.0.0.1:5380
dotnet build stubs/WebServices -nologo -v q >/dev/null
dotnet stubs/WebServices/bin/Debug/net10.0/WebServices.dll --urls "$PELVONIA_WEB_SERVICES" --UserToken "$PELVONIA_USER_TOKEN" >"$run/webservices.log" 2>&1 &
pids+=($!)
wait_port 5380

# Dovecot (IMAP, LMTP) and OpenSMTPD (SMTP, delivering into Dovecot over LMTP), from tests/mail
export PELVONIA_SMTP_PORT=2525 PELVONIA_IMAP_PORT=2143
chmod 755 "$run" && mkdir -p "$run/mail" && chown mail:mail "$run/mail" && cp tests/mail/users "$run/users"
for conf in dovecot.conf smtpd.conf; do
  sed -e "s|RUN|$run|g; s|IMAP_PORT|$PELVONIA_IMAP_PORT|; s|LMTP_PORT|2424|; s|SMTP_PORT|$PELVONIA_SMTP_PORT|" "tests/mail/$conf" >"$run/$conf"
done
dovecot -F -c "$run/dovecot.conf" & pids+=($!)
smtpd -d -f "$run/smtpd.conf" >"$run/smtpd.log" 2>&1 & pids+=($!)
wait_port "$PELVONIA_IMAP_PORT"; wait_port "$PELVONIA_SMTP_PORT"

# MariaDB, and stubs/SqlServer: the stand-in SQL Server that hands the table store's statements to it
mkdir -p "$run/mysql" && chown mysql:mysql "$run/mysql"
mariadb-install-db --user=mysql --datadir="$run/mysql/data" --auth-root-authentication-method=socket >"$run/mariadb-install.log" 2>&1
mariadbd --user=mysql --datadir="$run/mysql/data" --socket="$run/mysql/mysqld.sock" --port=3307 --bind-address=127.0.0.1 >"$run/mariadb.log" 2>&1 & pids+=($!)
wait_port 3307
mariadb --socket="$run/mysql/mysqld.sock" -e "CREATE USER 'pelvonia'@'localhost' IDENTIFIED BY 'Pelvonia#1'; GRANT ALL PRIVILEGES ON *.* TO 'pelvonia'@'localhost';"
dotnet build stubs/SqlServer -nologo -v q >/dev/null
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 14330 "Server=127.0.0.1;Port=3307" >"$run/sqlserver.log" 2>&1 & pids+=($!)
wait_port 14330
export PELVONIA_SQLSERVER="Server=127.0.0.1,14330;User Id=pelvonia;Password=Pelvonia#1;Encrypt=False;MultipleActiveResultSets=True"

dotnet test tests --nologo | tee "$run/test.log"
sed -nE 's/.*Failed: +([0-9]+), Passed: +([0-9]+).*/\2 passed, \1 failed/p' "$run/test.log" | tail -1
