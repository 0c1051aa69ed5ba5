#!/bin/bash
# Creates, as root, the Unix users and groups that the sign-in stand-in's test accounts
# (stubs/signin/signin.conf) map to. Safe to run again.
set -e
group() { getent group "$1" >/dev/null || groupadd "$1"; }
user() { id "$1" >/dev/null 2>&1 || useradd -M -s /usr/sbin/nologin ${2:+-G "$2"} "$1"; }
# BUILTIN\Administrators (no members) and MediaAccessTest's StandardUser, RestrictedUser.
group ixadmins
user ixstandard
user ixrestricted
