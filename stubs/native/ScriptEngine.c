/* Stand-in for ScriptEngine.dll (the Perl script console engine): embeds Debian's libperl, one
 * interpreter per engine, with the hdtPerl:: subs reaching the JTAGLib stand-in. */
#include <EXTERN.h>
#include <perl.h>
#include <XSUB.h>
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <limits.h>
#include <pthread.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* the JTAGLib stand-in, linked in so that its process-global target is the one the program uses */
typedef struct { uint8_t DevType, DevIndex, r1, r2; uint64_t r3, r4; } OPENDEVICE_INFO;
int JL_OpenDevice(uint8_t devType, void **ph);
int JL_OpenDeviceEx(OPENDEVICE_INFO info, void **ph);
int JL_CloseDevice(void *h);
int JTAG_GetCPUMask(void *h, uint8_t node, uint8_t core, uint64_t *mask);
int HDT_Misc(void *h, uint64_t mask, uint64_t sub);
int HDT_Read(void *h, uint64_t mask, uint8_t type, uint64_t addr, uint8_t bits, uint64_t *val);
int HDT_Write(void *h, uint64_t mask, uint8_t type, uint64_t addr, uint8_t bits, uint64_t val);

enum { T_GPR = 1, T_SR = 2, T_MSR = 3, T_MEM = 4, T_IO = 5 };
enum { SE_E_LANGUAGE = -1, SE_E_JTAG = -2, SE_E_PERL = -3 };

typedef int (*out_cb)(const char *);
typedef int (*str_cb)(char **);                 /* the managed side stores a malloc'd string */
typedef void (*diag_cb)(const char *, int, int);
typedef int (*reg_cb)(const char *, int, int *, int *, int, int);

typedef struct {
    PerlInterpreter *perl;
    void *jtag;
    uint64_t mask;
    int node, core;
    out_cb out;
    int show_err, show_warn;
    str_cb in, dir, ver;
    diag_cb diag;
    reg_cb rdreg, wrreg;
    char *err;
} engine_t;

static int last_code;
static pthread_once_t sys_once = PTHREAD_ONCE_INIT;

static engine_t *me(pTHX)
{
    SV **s = hv_fetchs(PL_modglobal, "hdtPerl::engine", 0);
    return INT2PTR(engine_t *, SvIV(*s));
}

/* ---- the hdtPerl:: subs; each returns a status (0, or the JTAGLib error) ---- */
XS(xs_setnode)   /* setnode N (ix 0), setcore N (ix 1) */
{
    dXSARGS; dXSI32;
    engine_t *e = me(aTHX);
    uint64_t m;
    if (items != 1) croak_xs_usage(cv, "n");
    int n = (int)SvIV(ST(0)), node = ix ? e->node : n, core = ix ? n : e->core;
    int r = JTAG_GetCPUMask(e->jtag, (uint8_t)node, (uint8_t)core, &m);
    if (!r) { e->node = node; e->core = core; e->mask = m; }
    XSRETURN_IV(r);
}

/* The config address latch at 0xCF8 only takes dword writes; other sizes would leave stale bytes. */
static uint8_t io_bits(int type, uint64_t addr, uint8_t bits) { return type == T_IO && addr == 0xCF8 ? 32 : bits; }

XS(xs_read32)    /* read_<type>32 ahi, alo, bits, \$hi, \$lo (ix = address type) */
{
    dXSARGS; dXSI32;
    engine_t *e = me(aTHX);
    uint64_t v = 0;
    if (items != 5 || !SvROK(ST(3)) || !SvROK(ST(4))) croak_xs_usage(cv, "ahi, alo, bits, \\$hi, \\$lo");
    uint64_t a = SvUV(ST(0)) << 32 | (SvUV(ST(1)) & 0xFFFFFFFF);
    int r = HDT_Read(e->jtag, e->mask, (uint8_t)ix, a, io_bits(ix, a, (uint8_t)SvUV(ST(2))), &v);
    if (!r) { sv_setuv(SvRV(ST(3)), v >> 32); sv_setuv(SvRV(ST(4)), v & 0xFFFFFFFF); }
    XSRETURN_IV(r);
}

XS(xs_write32)   /* write_<type>32 ahi, alo, bits, dhi, dlo */
{
    dXSARGS; dXSI32;
    engine_t *e = me(aTHX);
    if (items != 5) croak_xs_usage(cv, "ahi, alo, bits, dhi, dlo");
    uint64_t a = SvUV(ST(0)) << 32 | (SvUV(ST(1)) & 0xFFFFFFFF);
    uint64_t v = SvUV(ST(3)) << 32 | (SvUV(ST(4)) & 0xFFFFFFFF);
    XSRETURN_IV(HDT_Write(e->jtag, e->mask, (uint8_t)ix, a, io_bits(ix, a, (uint8_t)SvUV(ST(2))), v));
}

/* a 64-bit value object: a blessed reference to a scalar holding the value */
XS(xs_newqw)     /* newqw 'hex' */
{
    dXSARGS;
    if (items != 1) croak_xs_usage(cv, "hex");
    SV *rv = newRV_noinc(newSVuv(strtoull(SvPV_nolen(ST(0)), NULL, 16)));
    ST(0) = sv_2mortal(sv_bless(rv, gv_stashpvs("hdtPerl::qw", GV_ADD)));
    XSRETURN(1);
}

static uint64_t qw_get(pTHX_ SV *sv) { return SvUV(SvROK(sv) ? SvRV(sv) : sv); }

XS(xs_memory64)  /* read_memory64 (ix 0) / write_memory64 (ix 1) $addrObj, bits, $valObj */
{
    dXSARGS; dXSI32;
    engine_t *e = me(aTHX);
    if (items != 3) croak_xs_usage(cv, "$addr, bits, $value");
    uint64_t a = qw_get(aTHX_ ST(0)), v = ix ? qw_get(aTHX_ ST(2)) : 0;
    uint8_t bits = (uint8_t)SvUV(ST(1));
    int r = ix ? HDT_Write(e->jtag, e->mask, T_MEM, a, bits, v) : HDT_Read(e->jtag, e->mask, T_MEM, a, bits, &v);
    if (!r && !ix) sv_setuv(SvROK(ST(2)) ? SvRV(ST(2)) : ST(2), v);
    XSRETURN_IV(r);
}

XS(xs_execute32) /* execute_hdt_command32 (0xF, 0, misc, 0): command 0xF is an HDT_Misc function */
{
    dXSARGS;
    engine_t *e = me(aTHX);
    if (items != 4) croak_xs_usage(cv, "cmd, a, misc, b");
    XSRETURN_IV(SvUV(ST(0)) == 0xF ? HDT_Misc(e->jtag, e->mask, SvUV(ST(2))) : -4);
}

/* ---- the host callbacks ---- */
static SV *take_string(pTHX_ str_cb cb, const char *suffix)
{
    char *s = NULL;
    if (!cb) return &PL_sv_undef;
    cb(&s);
    PERL_SET_CONTEXT(aTHX);                    /* the host may have run another engine meanwhile */
    if (!s) return &PL_sv_undef;
    SV *sv = sv_2mortal(newSVpvf("%s%s", s, suffix));
    free(s);
    return sv;
}

XS(xs_out)       /* _out kind, text: 1 STDOUT, 2 STDERR, 3 warning */
{
    dXSARGS;
    engine_t *e = me(aTHX);
    if (items != 2) croak_xs_usage(cv, "kind, text");
    int k = (int)SvIV(ST(0));
    if (e->out && (k == 1 || (k == 2 && e->show_err) || (k == 3 && e->show_warn))) {
        e->out(SvPV_nolen(ST(1)));
        PERL_SET_CONTEXT(aTHX);
    }
    XSRETURN_EMPTY;
}

XS(xs_in)        /* _in: one line from the input callback, or undef */
{
    dXSARGS;
    PERL_UNUSED_VAR(items);
    ST(0) = take_string(aTHX_ me(aTHX)->in, "\n");
    XSRETURN(1);
}

XS(xs_string)    /* script_dir (ix 0), hdt_version (ix 1) */
{
    dXSARGS; dXSI32;
    engine_t *e = me(aTHX);
    PERL_UNUSED_VAR(items);
    ST(0) = take_string(aTHX_ ix ? e->ver : e->dir, "");
    XSRETURN(1);
}

XS(xs_load_diag) /* load_diag DIR: the host loads a cache diagnostic for the current node/core */
{
    dXSARGS;
    engine_t *e = me(aTHX);
    if (items != 1) croak_xs_usage(cv, "dir");
    if (!e->diag) XSRETURN_IV(1);
    e->diag(SvPV_nolen(ST(0)), e->node, e->core);
    PERL_SET_CONTEXT(aTHX);
    XSRETURN_IV(0);
}

XS(xs_register)  /* read_register NAME, CLASS, \$hi, \$lo (ix 0); write_register NAME, CLASS, HI, LO (ix 1) */
{
    dXSARGS; dXSI32;
    engine_t *e = me(aTHX);
    reg_cb cb = ix ? e->wrreg : e->rdreg;
    if (items != 4 || (!ix && (!SvROK(ST(2)) || !SvROK(ST(3))))) croak_xs_usage(cv, "name, class, hi, lo");
    int hi = ix ? (int)SvUV(ST(2)) : 0, lo = ix ? (int)SvUV(ST(3)) : 0;
    if (!cb) XSRETURN_IV(1);
    int r = cb(SvPV_nolen(ST(0)), (int)SvIV(ST(1)), &hi, &lo, e->node, e->core);
    PERL_SET_CONTEXT(aTHX);
    if (!r && !ix) { sv_setuv(SvRV(ST(2)), (uint32_t)hi); sv_setuv(SvRV(ST(3)), (uint32_t)lo); }
    XSRETURN_IV(r);
}

EXTERN_C void boot_DynaLoader(pTHX_ CV *cv);

static void xs_init(pTHX)
{
    static const struct { const char *name; XSUBADDR_t f; I32 ix; } subs[] = {
        { "hdtPerl::setnode", xs_setnode, 0 },        { "hdtPerl::setcore", xs_setnode, 1 },
        { "hdtPerl::read_gpr32", xs_read32, T_GPR },  { "hdtPerl::write_gpr32", xs_write32, T_GPR },
        { "hdtPerl::read_sr32", xs_read32, T_SR },    { "hdtPerl::write_sr32", xs_write32, T_SR },
        { "hdtPerl::read_msr32", xs_read32, T_MSR },  { "hdtPerl::write_msr32", xs_write32, T_MSR },
        { "hdtPerl::read_io32", xs_read32, T_IO },    { "hdtPerl::write_io32", xs_write32, T_IO },
        { "hdtPerl::newqw", xs_newqw, 0 },
        { "hdtPerl::read_memory64", xs_memory64, 0 }, { "hdtPerl::write_memory64", xs_memory64, 1 },
        { "hdtPerl::execute_hdt_command32", xs_execute32, 0 },
        { "hdtPerl::read_register", xs_register, 0 }, { "hdtPerl::write_register", xs_register, 1 },
        { "hdtPerl::load_diag", xs_load_diag, 0 },
        { "hdtPerl::script_dir", xs_string, 0 },      { "hdtPerl::hdt_version", xs_string, 1 },
        { "hdtPerl::_out", xs_out, 0 },               { "hdtPerl::_in", xs_in, 0 },
    };
    newXS("DynaLoader::boot_DynaLoader", boot_DynaLoader, __FILE__);
    for (size_t i = 0; i < sizeof subs / sizeof subs[0]; i++)
        CvXSUBANY(newXS(subs[i].name, subs[i].f, __FILE__)).any_i32 = subs[i].ix;
}

/* STDOUT/STDERR/STDIN are tied to the host callbacks; warnings go through the warning switch. */
static const char bootstrap[] =
    "package hdtPerl::Handle;\n"
    "sub TIEHANDLE { my ($c, $k) = @_; bless \\$k, $c }\n"
    "sub PRINT { my $k = ${shift()}; hdtPerl::_out($k, join(defined $, ? $, : '', @_) . (defined $\\ ? $\\ : '')); 1 }\n"
    "sub PRINTF { my $k = ${shift()}; hdtPerl::_out($k, sprintf(shift, @_)); 1 }\n"
    "sub WRITE { my ($s, $b, $n, $o) = @_; hdtPerl::_out($$s, substr($b, $o || 0, $n)); $n }\n"
    "sub READLINE { my $l = hdtPerl::_in(); wantarray ? (defined $l ? ($l) : ()) : $l }\n"
    "sub BINMODE { 1 }\n"
    "sub CLOSE { 1 }\n"
    "package main;\n"
    "tie *STDIN, 'hdtPerl::Handle', 0; tie *STDOUT, 'hdtPerl::Handle', 1; tie *STDERR, 'hdtPerl::Handle', 2;\n"
    "$SIG{__WARN__} = sub { hdtPerl::_out(3, $_[0]) };\n";

static void sys_init(void)
{
    static int argc = 1;
    static char arg0[] = "", *args[] = { arg0, NULL }, *envs[] = { NULL };
    char **argv = args, **env = envs;
    struct sigaction fpe;
    sigaction(SIGFPE, NULL, &fpe);             /* perl ignores SIGFPE; the host runtime needs it */
    PERL_SYS_INIT3(&argc, &argv, &env);
    sigaction(SIGFPE, &fpe, NULL);
    /* the host loads this library privately; XS modules (POSIX, Fcntl, ...) need libperl global */
    Dl_info di;
    if (dladdr((void *)perl_alloc, &di) && di.dli_fname) dlopen(di.dli_fname, RTLD_NOW | RTLD_GLOBAL | RTLD_NOLOAD);
}

static void set_err(engine_t *e, const char *msg)
{
    free(e->err);
    e->err = strdup(msg ? msg : "");
}

/* Evaluates code and frees it; exit() in the script ends it and counts as success. */
static int run(engine_t *e, SV *code)
{
    PerlInterpreter *my_perl = e->perl;
    volatile int ok = 1;
    int ret;
    dJMPENV;
    JMPENV_PUSH(ret);
    if (ret == 0) {
        eval_sv(code, G_EVAL | G_DISCARD | G_VOID);
        if (SvTRUE(ERRSV)) { set_err(e, SvPV_nolen(ERRSV)); ok = 0; }
    }
    JMPENV_POP;
    PERL_SET_CONTEXT(my_perl);
    SvREFCNT_dec(code);
    FREETMPS;
    return ok;
}

void *SE_InitScriptEngineEx(const char *lang, int accessLevel, int jtagIndex)
{
    (void)accessLevel;
    if (!lang || strcasecmp(lang, "Perl")) { last_code = SE_E_LANGUAGE; return NULL; }
    engine_t *e = calloc(1, sizeof *e);
    if (!e) { last_code = SE_E_PERL; return NULL; }
    OPENDEVICE_INFO info = { .DevType = 1, .DevIndex = (uint8_t)jtagIndex };
    if ((jtagIndex >= 0 ? JL_OpenDeviceEx(info, &e->jtag) : JL_OpenDevice(1, &e->jtag))
        || JTAG_GetCPUMask(e->jtag, 0, 0, &e->mask)) {
        last_code = SE_E_JTAG;
        free(e);
        return NULL;
    }
    pthread_once(&sys_once, sys_init);
    static char a0[] = "", a1[] = "-e", a2[] = "0";
    char *args[] = { a0, a1, a2, NULL };
    PerlInterpreter *my_perl = e->perl = perl_alloc();
    if (!my_perl) { last_code = SE_E_PERL; JL_CloseDevice(e->jtag); free(e); return NULL; }
    PERL_SET_CONTEXT(my_perl);
    perl_construct(my_perl);
    PL_origalen = 1;                           /* $0 must not write into args */
    if (perl_parse(my_perl, xs_init, 3, args, NULL) || perl_run(my_perl)) {
        last_code = SE_E_PERL;
        PL_perl_destruct_level = 1;
        perl_destruct(my_perl);
        perl_free(my_perl);
        JL_CloseDevice(e->jtag);
        free(e);
        return NULL;
    }
    (void)hv_stores(PL_modglobal, "hdtPerl::engine", newSViv(PTR2IV(e)));
    eval_pv(bootstrap, TRUE);
    return e;
}

int SE_GetLastErrorCode(void) { return last_code; }

int SE_SetOutputCallback(engine_t *e, out_cb cb, int showErr, int showWarn)
{ if (!e) return 0; e->out = cb; e->show_err = showErr; e->show_warn = showWarn; return 1; }
int SE_SetInputCallback(engine_t *e, str_cb cb) { if (!e) return 0; e->in = cb; return 1; }
int SE_SetScriptDirCallback(engine_t *e, str_cb cb) { if (!e) return 0; e->dir = cb; return 1; }
int SE_SetHDTPerlVersionCallback(engine_t *e, str_cb cb) { if (!e) return 0; e->ver = cb; return 1; }
int SE_SetDiagCallback(engine_t *e, diag_cb cb, int showErr, int showWarn)
{ (void)showErr; (void)showWarn; if (!e) return 0; e->diag = cb; return 1; }
int SE_SetReadRegisterCallback(engine_t *e, reg_cb cb) { if (!e) return 0; e->rdreg = cb; return 1; }
int SE_SetWriteRegisterCallback(engine_t *e, reg_cb cb) { if (!e) return 0; e->wrreg = cb; return 1; }

int SE_ExecuteScriptCommand(engine_t *e, const char *cmd, char *out, int outLen)
{
    if (out && outLen > 0) out[0] = 0;         /* all output goes through the output callback */
    if (!e || !cmd) return 0;
    PerlInterpreter *my_perl = e->perl;
    PERL_SET_CONTEXT(my_perl);
    return run(e, newSVpv(cmd, 0));
}

/* Opens a script path the way the host sees it: backslashes are separators, and (like
 * MONO_IOMAP) each component may differ in case from the file system. */
static FILE *open_script(const char *path)
{
    char *p = strdup(path), buf[PATH_MAX], *save, *tok;
    FILE *f;
    for (char *q = p; *q; q++) if (*q == '\\') *q = '/';
    if ((f = fopen(p, "rb"))) { free(p); return f; }
    strcpy(buf, p[0] == '/' ? "" : ".");
    for (tok = strtok_r(p, "/", &save); tok; tok = strtok_r(NULL, "/", &save)) {
        DIR *d = opendir(buf[0] ? buf : "/");
        struct dirent *de = NULL;
        while (d && (de = readdir(d)) && strcasecmp(de->d_name, tok)) {}
        size_t n = strlen(buf);
        snprintf(buf + n, sizeof buf - n, "/%s", de ? de->d_name : tok);
        if (d) closedir(d);
    }
    free(p);
    return fopen(buf, "rb");
}

int SE_ExecuteScriptFile(engine_t *e, const char *path)
{
    if (!e || !path) return 0;
    PerlInterpreter *my_perl = e->perl;
    PERL_SET_CONTEXT(my_perl);
    FILE *f = open_script(path);
    if (!f) {
        char msg[PATH_MAX + 64];
        snprintf(msg, sizeof msg, "Can't open script file \"%s\": %s\n", path, strerror(errno));
        set_err(e, msg);
        return 0;
    }
    SV *code = newSVpvf("#line 1 \"%s\"\n", path);
    char buf[8192];
    size_t n;
    while ((n = fread(buf, 1, sizeof buf, f)) > 0) sv_catpvn(code, buf, n);
    fclose(f);
    /* scripts saved on Windows end their lines with CR LF */
    STRLEN len;
    char *s = SvPV(code, len), *d = s;
    for (STRLEN i = 0; i < len; i++) if (!(s[i] == '\r' && i + 1 < len && s[i + 1] == '\n')) *d++ = s[i];
    SvCUR_set(code, d - s);
    *d = 0;
    return run(e, code);
}

int SE_GetLastErrorMessage(engine_t *e, char *buf, int cap)
{
    if (!e || !buf || cap <= 0) return 0;
    snprintf(buf, (size_t)cap, "%s", e->err ? e->err : "");
    return 1;
}

int SE_CloseScriptEngine(engine_t *e)
{
    if (!e) return 0;
    PerlInterpreter *my_perl = e->perl;
    /* the host may be finalizing: its callbacks can no longer be called */
    e->out = NULL; e->in = e->dir = e->ver = NULL; e->diag = NULL; e->rdreg = e->wrreg = NULL;
    PERL_SET_CONTEXT(my_perl);
    PL_perl_destruct_level = 1;
    perl_destruct(my_perl);
    perl_free(my_perl);
    JL_CloseDevice(e->jtag);
    free(e->err);
    free(e);
    return 1;
}
