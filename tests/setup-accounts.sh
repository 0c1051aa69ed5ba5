#!/bin/bash
# Creates, as root, the Unix users and groups that the sign-in stand-in's test accounts
# (stubs/signin/signin.conf, tests/SAN/signin-test.conf) map to. Safe to run again.
set -e
host=$(hostname)
host=${host%%.*}
group() { getent group "$1" >/dev/null || groupadd "$1"; }
user() { id "$1" >/dev/null 2>&1 || useradd -M -s /usr/sbin/nologin "$1"; [ -z "$2" ] || usermod -a -G "$2" "$1"; }
# channel access security tests; a role is the group of that exact name, TESTDOM\ixchanops too
group ixchanops
group 'TESTDOM\ixchanops'
user ixchanok 'ixchanops,TESTDOM\ixchanops'
user ixchandeny 'ixchanops,TESTDOM\ixchanops'
# SAN configuration service tests: sanadmin in BUILTIN\Administrators and sank2admin in
# <host>\K2Administrators, the two roles that Gateway.CheckLogin accepts, and sanuser in neither
group 'BUILTIN\Administrators'
group "$host\\K2Administrators"
user sanadmin 'BUILTIN\Administrators'
user sank2admin "$host\\K2Administrators"
user sanuser
# media access tests: BUILTIN\Administrators (no members), MediaAccessTest's StandardUser, RestrictedUser, and the FTP account movie
group ixadmins
user ixstandard
user ixrestricted
user movie
