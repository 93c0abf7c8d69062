#!/bin/sh
# Creates the login role and the database that the program and its tests use on the local PostgreSQL
# (Debian's postgresql 15, cluster "15 main", started with: pg_ctlcluster 15 main start), then loads
# schema/*.sql into it in file-name order. Safe to run again: it changes nothing that is already there,
# except that it sets the role's password again.
#
# Settings (environment): NORNENIA_DB_NAME, NORNENIA_DB_USER, NORNENIA_DB_PASSWORD (default: nornenia each),
# NORNENIA_DB_HOST (default 127.0.0.1), NORNENIA_DB_PORT (default 5432).
# The program and the tests then connect with:
#   Host=127.0.0.1;Port=5432;Database=nornenia;Username=nornenia;Password=nornenia
set -eu

DIR=$(cd "$(dirname "$0")" && pwd)
DB_NAME=${NORNENIA_DB_NAME:-nornenia}
DB_USER=${NORNENIA_DB_USER:-nornenia}
DB_PASSWORD=${NORNENIA_DB_PASSWORD:-nornenia}
DB_HOST=${NORNENIA_DB_HOST:-127.0.0.1}
DB_PORT=${NORNENIA_DB_PORT:-5432}

for v in "$DB_NAME" "$DB_USER"; do
    case "$v" in
        *[!a-z0-9_]*|'') echo "create-db.sh: names must be lower-case letters, digits and _: '$v'" >&2; exit 2 ;;
    esac
done
case "$DB_PASSWORD" in
    *"'"*) echo "create-db.sh: the password must not contain a quote" >&2; exit 2 ;;
esac

# psql as the database superuser (peer authentication of the local socket).
if [ "$(id -un)" = postgres ]; then
    admin() { psql -X -v ON_ERROR_STOP=1 -qtA "$@"; }
elif [ "$(id -u)" = 0 ]; then
    admin() { runuser -u postgres -- psql -X -v ON_ERROR_STOP=1 -qtA "$@"; }
else
    admin() { sudo -u postgres psql -X -v ON_ERROR_STOP=1 -qtA "$@"; }
fi

if [ "$(admin -c "SELECT 1 FROM pg_roles WHERE rolname = '$DB_USER'")" = 1 ]; then
    admin -c "ALTER ROLE $DB_USER WITH LOGIN PASSWORD '$DB_PASSWORD'"
else
    admin -c "CREATE ROLE $DB_USER WITH LOGIN PASSWORD '$DB_PASSWORD'"
fi

if [ "$(admin -c "SELECT 1 FROM pg_database WHERE datname = '$DB_NAME'")" != 1 ]; then
    admin -c "CREATE DATABASE $DB_NAME OWNER $DB_USER ENCODING 'UTF8' TEMPLATE template0"
fi
admin -c "ALTER ROLE $DB_USER IN DATABASE $DB_NAME SET search_path = nornenia, public"

for f in "$DIR"/*.sql; do
    [ -e "$f" ] || continue
    echo "create-db.sh: loading $(basename "$f")"
    PGPASSWORD=$DB_PASSWORD PGOPTIONS="-c client_min_messages=warning" psql -X -v ON_ERROR_STOP=1 -q -h "$DB_HOST" -p "$DB_PORT" -U "$DB_USER" -d "$DB_NAME" -f "$f"
done
echo "create-db.sh: database $DB_NAME ready for $DB_USER on $DB_HOST:$DB_PORT"
