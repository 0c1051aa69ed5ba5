/* signin.c -- STAND-IN for Windows sign-in and account look-ups (advapi32.dll, kernel32.dll), so
 * the code's P/Invokes run under Mono on Linux. It is NOT a security boundary: it signs in
 * only the accounts listed in its settings file, with plain-text passwords, and refuses all others.
 * Built twice from this file, as libadvapi32.so and libkernel32.so (see signin.targets).
 *
 * Settings: the file named by $IXMEZO_SIGNIN_CONF, else signin.conf beside this library. Re-read
 * on every call. One entry a line, fields separated by TABs; lines starting with '#' are comments:
 *   [DOMAIN\]user  <TAB> password <TAB> unixuser         an account LogonUser accepts
 *   group:  <TAB> [DOMAIN\]name <TAB> unixgroup [<TAB> SID]   a group the look-ups know
 * Names and domains match case-insensitively; passwords exactly. An entry with no domain is a
 * local account: it matches the domain "", "." or the host name, and reports the host name.
 * A name looked up without a domain matches an entry of any domain. Entries whose Unix account
 * or group does not exist are ignored, and so are accounts mapped to uid 0 (token 0 = no token).
 * Token = the Unix uid of the mapped account (what Mono's new WindowsIdentity(IntPtr) takes).
 * SIDs: user S-1-5-21-0-0-0-<uid>; group S-1-5-21-0-0-1-<gid>, or the SID given on its line, or
 * S-1-5-32-544 / S-1-5-32-545 for BUILTIN\Administrators / BUILTIN\Users; Everyone is built in
 * as S-1-1-0 and every token is in it. Binary SIDs have the Windows layout and come from malloc.
 * Strings: LogonUser gets UTF-16 (CharSet.Unicode); the others get and return UTF-8 (what Mono on
 * Linux passes for CharSet.Auto / LPTStr). Win32 error codes go to errno, which Mono reads back
 * for SetLastError=true. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <grp.h>
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

enum { E_DENIED = 5, E_HANDLE = 6, E_MEMORY = 8, E_PARAM = 87, E_BUFFER = 122, E_LOGON = 1326,
       E_NONE_MAPPED = 1332, E_SID = 1337 };
typedef struct { char line[1024], *dom, *name, *pass, *unx, sid[96]; int group, use; long id; } ent;
typedef struct { char *dom, *name, *pass; } query;
typedef int (*pred)(ent *, const void *);

static int fail(int e) { errno = e; return 0; }
static int ok(void) { errno = 0; return 1; }

static void split(char *s, char **dom, char **name)
{
    char *b = strchr(s, '\\');
    if (b) { *b = 0; *dom = s; *name = b + 1; } else { *dom = ""; *name = s; }
}

static const char *domain_of(ent *e, char *host)   /* the domain the look-ups report */
{
    if (*e->dom || e->use == 5) return e->dom;
    gethostname(host, 256); host[255] = 0;
    return host;
}

static int dom_eq(const char *want, ent *e)
{
    char h[256];
    if (!*want || !strcasecmp(want, e->dom)) return 1;
    return !*e->dom && e->use != 5 && (!strcmp(want, ".") || !strcasecmp(want, domain_of(e, h)));
}

static int resolve(ent *e)   /* sets id, use and sid from the Unix account; 0 if there is none */
{
    char buf[4096]; struct passwd pw, *p; struct group gr, *g;
    if (!e->group) {
        if (getpwnam_r(e->unx, &pw, buf, sizeof buf, &p) || !p || !p->pw_uid) return 0;
        e->id = p->pw_uid; e->use = 1;
        snprintf(e->sid, sizeof e->sid, "S-1-5-21-0-0-0-%ld", e->id);
        return 1;
    }
    if (getgrnam_r(e->unx, &gr, buf, sizeof buf, &g) || !g) return 0;
    e->id = g->gr_gid; e->use = strcasecmp(e->dom, "BUILTIN") ? 2 : 4;
    if (*e->sid) return 1;
    if ((!*e->dom || e->use == 4) && !strcasecmp(e->name, "Administrators")) strcpy(e->sid, "S-1-5-32-544");
    else if ((!*e->dom || e->use == 4) && !strcasecmp(e->name, "Users")) strcpy(e->sid, "S-1-5-32-545");
    else snprintf(e->sid, sizeof e->sid, "S-1-5-21-0-0-1-%ld", e->id);
    return 1;
}

static int scan(ent *e, pred match, const void *arg)   /* first entry that matches, into *e */
{
    const char *path = getenv("IXMEZO_SIGNIN_CONF");
    char def[4096], *sl; Dl_info di; FILE *f;
    if (!path || !*path) {
        if (!dladdr((void *)scan, &di) || !di.dli_fname) return 0;
        snprintf(def, sizeof def - 16, "%s", di.dli_fname);
        sl = strrchr(def, '/');
        strcpy(sl ? sl + 1 : def, "signin.conf");
        path = def;
    }
    if ((f = fopen(path, "r"))) {
        while (fgets(e->line, sizeof e->line, f)) {
            char *fl[4] = { 0 }, *s = e->line; int n = 0;
            s[strcspn(s, "\r\n")] = 0;
            if (!*s || *s == '#') continue;
            for (; n < 4 && s; n++) { fl[n] = s; if ((s = strchr(s, '\t'))) *s++ = 0; }
            if (n < 3) continue;
            e->group = !strcmp(fl[0], "group:");
            split(e->group ? fl[1] : fl[0], &e->dom, &e->name);
            e->pass = e->group ? "" : fl[1]; e->unx = fl[2];
            snprintf(e->sid, sizeof e->sid, "%s", e->group && n > 3 ? fl[3] : "");
            if (resolve(e) && match(e, arg)) { fclose(f); return 1; }
        }
        fclose(f);
    }
    e->group = 1; e->dom = e->pass = e->unx = ""; e->name = "Everyone"; e->use = 5; e->id = -1;
    strcpy(e->sid, "S-1-1-0");
    return match(e, arg);
}

static int by_logon(ent *e, const void *a)
{
    const query *q = a;
    return !e->group && !strcasecmp(q->name, e->name) && dom_eq(q->dom, e) && !strcmp(q->pass, e->pass);
}
static int by_name(ent *e, const void *a) { const query *q = a; return !strcasecmp(q->name, e->name) && dom_eq(q->dom, e); }
static int by_sid(ent *e, const void *a) { return !strcasecmp(e->sid, a); }

static int sid_bin(const char *s, unsigned char *b)   /* string SID -> binary; returns its size or 0 */
{
    unsigned long long a; uint32_t v; char *end; int n;
    if ((*s != 'S' && *s != 's') || strncmp(s + 1, "-1-", 3) || (unsigned)(s[4] - '0') > 9) return 0;
    a = strtoull(s + 4, &end, 10);
    for (n = 0; *end == '-' && (unsigned)(end[1] - '0') <= 9 && n < 15; n++) {
        v = strtoul(end + 1, &end, 10);
        memcpy(b + 8 + 4 * n, &v, 4);
    }
    if (*end || !n || a >> 48) return 0;
    b[0] = 1; b[1] = n;
    for (int i = 0; i < 6; i++) b[2 + i] = a >> (8 * (5 - i));
    return 8 + 4 * n;
}

static int sid_str(const unsigned char *b, char *s, size_t sz)   /* binary SID -> string; 0 if invalid */
{
    unsigned long long a = 0; uint32_t v; int k;
    if (!b || b[0] != 1 || !b[1] || b[1] > 15) return 0;
    for (int i = 0; i < 6; i++) a = a << 8 | b[2 + i];
    k = snprintf(s, sz, "S-1-%llu", a);
    for (int i = 0; i < b[1]; i++) { memcpy(&v, b + 8 + 4 * i, 4); k += snprintf(s + k, sz - k, "-%u", v); }
    return 1;
}

static char *utf8(const uint16_t *w, char *o, size_t n)   /* UTF-16 (CharSet.Unicode) -> UTF-8 */
{
    size_t k = 0;
    for (; w && *w && k + 5 < n; w++) {
        uint32_t c = *w;
        if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++w - 0xDC00);
        if (c < 0x80) o[k++] = c;
        else if (c < 0x800) { o[k++] = 0xC0 | c >> 6; o[k++] = 0x80 | (c & 63); }
        else if (c < 0x10000) { o[k++] = 0xE0 | c >> 12; o[k++] = 0x80 | (c >> 6 & 63); o[k++] = 0x80 | (c & 63); }
        else { o[k++] = 0xF0 | c >> 18; o[k++] = 0x80 | (c >> 12 & 63); o[k++] = 0x80 | (c >> 6 & 63); o[k++] = 0x80 | (c & 63); }
    }
    o[k] = 0;
    return o;
}

int LogonUser(const uint16_t *user, const uint16_t *domain, const uint16_t *password, int type, int provider, intptr_t *token)
{
    char u[1024], d[1024], p[1024]; query q = { utf8(domain, d, sizeof d), utf8(user, u, sizeof u), utf8(password, p, sizeof p) }; ent e;
    if (!token || !scan(&e, by_logon, &q)) return fail(E_LOGON);
    *token = e.id;
    return ok();
}

int DuplicateToken(intptr_t token, int level, intptr_t *copy)
{
    if (!copy || token <= 0) return fail(E_HANDLE);
    *copy = token;
    return ok();
}

int CloseHandle(intptr_t handle) { return ok(); }

int RevertToSelf(void)   /* undoes Mono's impersonation: effective uid back to the saved uid */
{
    uid_t r, e, s;
    if (getresuid(&r, &e, &s) || setresuid(-1, s, -1)) return fail(E_DENIED);
    return ok();
}

int CheckTokenMembership(intptr_t token, const unsigned char *sid, int *is_member)
{
    char s[96], buf[4096]; struct passwd pw, *p; gid_t gs[1024]; int ng = 1024; ent e;
    if (!is_member || !sid_str(sid, s, sizeof s)) return fail(E_PARAM);
    *is_member = 0;
    if (!token) token = geteuid();
    if (!scan(&e, by_sid, s)) return ok();
    if (e.use == 5) *is_member = 1;
    else if (!e.group) *is_member = e.id == token;
    else if (!getpwuid_r(token, &pw, buf, sizeof buf, &p) && p && getgrouplist(p->pw_name, p->pw_gid, gs, &ng) >= 0)
        for (int i = 0; i < ng; i++) if (gs[i] == (gid_t)e.id) *is_member = 1;
    return ok();
}

int ConvertStringSidToSid(const char *str, void **sid)
{
    unsigned char b[68]; int n;
    if (!str || !sid || !(n = sid_bin(str, b))) return fail(E_SID);
    if (!(*sid = malloc(n))) return fail(E_MEMORY);
    memcpy(*sid, b, n);
    return ok();
}

int ConvertSidToStringSid(const unsigned char *sid, char **str)   /* Mono frees *str with free() */
{
    char s[96];
    if (!str || !sid_str(sid, s, sizeof s)) return fail(E_SID);
    if (!(*str = strdup(s))) return fail(E_MEMORY);
    return ok();
}

int LookupAccountName(const char *system, const char *account, unsigned char *sid, int *cbSid, char *domain, int *cbDomain, int *use)
{
    char a[1024], h[256]; const char *rd; unsigned char b[68]; int n, dl; query q; ent e;
    if (!account || !cbSid || !cbDomain) return fail(E_PARAM);
    snprintf(a, sizeof a, "%s", account);
    split(a, &q.dom, &q.name);
    if (!scan(&e, by_name, &q) || !(n = sid_bin(e.sid, b))) return fail(E_NONE_MAPPED);
    rd = domain_of(&e, h); dl = strlen(rd) + 1;
    if (!sid || !domain || *cbSid < n || *cbDomain < dl) { *cbSid = n; *cbDomain = dl; return fail(E_BUFFER); }
    memcpy(sid, b, n); memcpy(domain, rd, dl);
    *cbSid = n; *cbDomain = dl - 1;
    if (use) *use = e.use;
    return ok();
}

int LookupAccountSid(const char *system, const unsigned char *sid, char *name, int *cbName, char *domain, int *cbDomain, int *use)
{
    char s[96], h[256]; const char *rd; int nl, dl; ent e;
    if (!cbName || !cbDomain || !sid_str(sid, s, sizeof s)) return fail(E_PARAM);
    if (!scan(&e, by_sid, s)) return fail(E_NONE_MAPPED);
    rd = domain_of(&e, h); nl = strlen(e.name) + 1; dl = strlen(rd) + 1;
    if (!name || !domain || *cbName < nl || *cbDomain < dl) { *cbName = nl; *cbDomain = dl; return fail(E_BUFFER); }
    memcpy(name, e.name, nl); memcpy(domain, rd, dl);
    *cbName = nl - 1; *cbDomain = dl - 1;
    if (use) *use = e.use;
    return ok();
}
