#!/bin/bash
# Stands in for Active Directory: starts Debian's slapd (a real LDAP server) on ldap://127.0.0.1:389/
# with a small AD-like directory (base dc=nornenia,dc=test, domain nornenia.test) for the user module's AD sync
# (AdAccess/AdSynchronizer through stubs/AccountManagement). Users adsync1/Pass1!, adsync2/Pass2!.
# Idempotent: installs slapd if missing, starts it if not answering, adds only missing entries.
set -euo pipefail
HERE="$(cd "$(dirname "$0")" && pwd)"
DIR="${AD_SLAPD_DIR:-/var/lib/nornenia-slapd}"
BASE="dc=nornenia,dc=test"
ADMIN="cn=admin,$BASE"
PASS="${AD_SLAPD_PASS:-adsecret}"
URL="ldap://127.0.0.1:389/"
if ! [ -x /usr/sbin/slapd ] || ! command -v ldapadd >/dev/null; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get install -y -qq slapd ldap-utils >/dev/null || { apt-get update -qq && apt-get install -y -qq slapd ldap-utils >/dev/null; }
fi
mkdir -p "$DIR/db"
cat > "$DIR/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/inetorgperson.schema
include $HERE/ad.schema
pidfile $DIR/slapd.pid
modulepath /usr/lib/ldap
moduleload back_mdb
database mdb
suffix "$BASE"
rootdn "$ADMIN"
rootpw $PASS
directory $DIR/db
access to attrs=userPassword by self read by anonymous auth by * none
access to * by * read
CONF
# An AD domain name resolves to its domain controllers; here nornenia.test resolves to this slapd.
grep -qE '^127\.0\.0\.1[[:space:]].*\bnornenia\.test\b' /etc/hosts || echo "127.0.0.1 nornenia.test" >> /etc/hosts
if ! ldapsearch -x -H "$URL" -b "$BASE" -s base >/dev/null 2>&1; then
    if ldapsearch -x -H "$URL" -b "" -s base >/dev/null 2>&1; then
        # Another server (Debian's own slapd service, base dc=nodomain) holds the port: ours replaces it.
        service slapd stop >/dev/null 2>&1 || true
        [ -f "$DIR/slapd.pid" ] && kill "$(cat "$DIR/slapd.pid")" 2>/dev/null && sleep 1 || true
    fi
    /usr/sbin/slapd -f "$DIR/slapd.conf" -h "$URL"
    for i in $(seq 1 50); do ldapsearch -x -H "$URL" -b "" -s base >/dev/null 2>&1 && break; sleep 0.2; done
fi
# 68 = entry already exists: ldapadd -c skips those and adds the rest.
rc=0; ldapadd -c -x -H "$URL" -D "$ADMIN" -w "$PASS" -f "$HERE/directory.ldif" >/dev/null 2>&1 || rc=$?
if [ $rc -ne 0 ] && [ $rc -ne 68 ]; then echo "setup-slapd: ldapadd failed ($rc)" >&2; exit $rc; fi
ldapsearch -x -H "$URL" -b "$BASE" "(sAMAccountName=adsync1)" dn | grep -q '^dn:' || { echo "setup-slapd: directory not ready" >&2; exit 1; }
echo "setup-slapd: $URL $BASE ready"
