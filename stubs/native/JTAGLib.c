/* Stand-in for JTAGLib.dll (the JTAG probe driver) plus msvcrt's _controlfp: one simulated probe
 * wired to one process-global simulated target. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

#define JL_NODES          1       /* nodes answered by JTAG_GetNumberNodes */
#define JL_CORES_PER_NODE 2       /* must equal CpuRecK7.NumCMPs of the seeded CPU */
#define JL_CPUID          0x0F51  /* CPUID in the TAP answer: word = (CPUID << 12) | 1 */
#define JL_FIRMWARE       0x0100  /* version bits 16..31; appSettings FirmWare must be "0100" */
#define JL_CONNECTOR      0x800D  /* version bits 0..15 */
#define JL_DEVTYPE        3       /* DEVTYPE.POSSUM_USB_2 */
#define JL_HOSTBRIDGE_ID  0x9600  /* device id of the plain header-type-0 device 0:0.0 */
#define JL_PCI_VENDOR     0x1022
#define JL_ECAM_BASE      0xE0000000ULL /* PCIe ECAM window ("PCIe Base Address"), 256 MiB */
#define JL_IOAPIC_BASE    0xFEC00000ULL /* IOREGSEL at +0, IOWIN at +0x10 */

#define NCORES (JL_NODES * JL_CORES_PER_NODE)
#define ALL_MASK ((NCORES >= 64) ? ~0ULL : ((1ULL << NCORES) - 1))
enum { T_GPR = 1, T_SR = 2, T_MSR = 3, T_MEM = 4, T_IO = 5, T_ARRAY = 10, T_TAP = 0x100, T_DCT = 0x200, T_ENTRY = 0x300 };
enum { E_GEN = -1, E_UNINIT = -2, E_ARGS = -4, E_BITS = -5 };

typedef struct { uint8_t DevType, DevIndex, r1, r2; uint64_t r3, r4; } OPENDEVICE_INFO;
typedef struct { uint8_t DevType, r1, r2, r3; uint64_t r4, r5; } DEVICE_INFO;
/* JL_CONFIG and FUNCCTRL share one layout */
typedef struct { uint8_t OpType, Type, r1, r2; uint64_t Value, r3, r4, r5; uint32_t IsSupported; } CTRL;
typedef struct { uint64_t CPUMask, Address, Value; int32_t Result; uint8_t AddrType, OpType, sizeInBits; } BatchElement;
_Static_assert(sizeof(OPENDEVICE_INFO) == 24 && sizeof(DEVICE_INFO) == 24, "layout");
_Static_assert(sizeof(CTRL) == 48 && sizeof(BatchElement) == 32, "layout");

/* ---- target state ---- */
typedef struct reg { uint32_t type; uint64_t addr, val; struct reg *next; } reg_t;
static struct { int halted, dbreq; reg_t *regs[64], *entries[4096]; } cores[NCORES];   /* entries: cache/TLB arrays */
typedef struct page { uint64_t base; struct page *next; uint8_t b[4096]; } page_t;
static page_t *pages[1024];
typedef struct { uint32_t bdf; uint8_t cfg[4096]; } pcidev_t;     /* bdf = bus<<8 | dev<<3 | fn */
static pcidev_t pcidevs[1 + 4 * JL_NODES];
static uint8_t io[0x10000];
static uint32_t cf8, ioregsel, ioapic[0x40];
static uint64_t hdtcfg[5] = { 3, 3, 3, 1, 1 };   /* retry counts, trigger in/out polarity */
static uint64_t jlcfg[256];
static struct { int enabled; uint64_t latch; } fctl[5];
static int inited;
static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static __thread int last_err;

static uint64_t get_le(const uint8_t *b, int n) { uint64_t v = 0; while (n--) v = v << 8 | b[n]; return v; }
static void put_le(uint8_t *b, uint64_t v, int n) { for (int i = 0; i < n; i++, v >>= 8) b[i] = (uint8_t)v; }

static reg_t *reg_find(int c, uint32_t type, uint64_t addr, int create)
{
    reg_t **head = type == T_ENTRY ? &cores[c].entries[(addr >> 3 ^ addr >> 16 ^ addr >> 24) & 4095]
                                   : &cores[c].regs[(addr ^ type * 31) & 63], *r;
    for (r = *head; r; r = r->next)
        if (r->type == type && r->addr == addr) return r;
    if (!create || !(r = calloc(1, sizeof *r))) return NULL;
    r->type = type; r->addr = addr; r->next = *head; *head = r;
    return r;
}
static uint64_t reg_get(int c, uint32_t t, uint64_t a) { reg_t *r = reg_find(c, t, a, 0); return r ? r->val : 0; }
static void reg_set(int c, uint32_t t, uint64_t a, uint64_t v) { reg_t *r = reg_find(c, t, a, 1); if (r) r->val = v; }

/* Reset state of a core, halted in real-mode BIOS code at F000:E05B (linear 0xFE05B):
 * RFLAGS 2, RIP E05B, CR0 60000010 (PE clear), CS sel F000 / base F0000 / attr 9B,
 * DR6 FFFF0FF0, DR7 400, APIC base MSR FEE00800 (+ BSP bit 0x100 on core 0); the MTRRs as
 * firmware leaves them: variable MTRR 0 covers DRAM (0..2 GB) as write-back, SYSCFG
 * MtrrFixDramEn and MtrrVarDramEn set. Cache/TLB array entries are kept. */
static void seed_core(int c)
{
    for (int i = 0; i < 64; i++)
        while (cores[c].regs[i]) { reg_t *n = cores[c].regs[i]->next; free(cores[c].regs[i]); cores[c].regs[i] = n; }
    reg_set(c, T_GPR, 8, 0x2);          reg_set(c, T_GPR, 9, 0xE05B);
    reg_set(c, T_SR, 0x00, 0x60000010); reg_set(c, T_SR, 0xE1, 0xF000);
    reg_set(c, T_SR, 0xA1, 0xF0000);    reg_set(c, T_SR, 0xC1, 0x9B);
    reg_set(c, T_SR, 0x248, 0xFFFF0FF0); reg_set(c, T_SR, 0x06, 0x400);
    reg_set(c, T_MSR, 0x1B, 0xFEE00800 | (c == 0 ? 0x100 : 0));
    reg_set(c, T_MSR, 0x200, 0x6);      reg_set(c, T_MSR, 0x201, 0xFF80000800);
    reg_set(c, T_MSR, 0xC0010010, 0x140000);
}

static uint8_t *mem_byte(uint64_t a, int create)
{
    page_t **head = &pages[(a >> 12) & 1023], *p;
    for (p = *head; p; p = p->next)
        if (p->base == (a & ~0xFFFULL)) return &p->b[a & 0xFFF];
    if (!create || !(p = calloc(1, sizeof *p))) return NULL;
    p->base = a & ~0xFFFULL; p->next = *head; *head = p;
    return &p->b[a & 0xFFF];
}

static void setup(void)
{
    /* cli; cld; xor ax,ax; mov ds,ax; mov ss,ax; mov sp,7C00h; mov al,55h; out 80h,al;
     * wait: in al,64h; test al,2; jnz wait; jmp $ */
    static const uint8_t code[] = { 0xFA, 0xFC, 0x31, 0xC0, 0x8E, 0xD8, 0x8E, 0xD0, 0xBC, 0x00, 0x7C,
        0xB0, 0x55, 0xE6, 0x80, 0xE4, 0x64, 0xA8, 0x02, 0x75, 0xFA, 0xEB, 0xFE };
    for (unsigned i = 0; i < sizeof code; i++) *mem_byte(0xFE05B + i, 1) = code[i];
    put_le(mem_byte(0xFEE00030, 1), 0x00050010, 4);       /* local APIC version register */
    for (int c = 0; c < NCORES; c++) { seed_core(c); cores[c].halted = 1; }
    memset(io, 0xFF, sizeof io);
    ioapic[1] = 0x00170011;                                /* IOAPIC version: 24 entries */
    /* 0:0.0 host bridge (header type 0); 0:18+n.0-3 HT functions 1100..1103 (multi-function) */
    for (int i = 0; i < 1 + 4 * JL_NODES; i++) {
        pcidev_t *d = &pcidevs[i];
        int fn = (i - 1) & 3;
        d->bdf = i ? (uint32_t)((0x18 + (i - 1) / 4) << 3 | fn) : 0;
        put_le(d->cfg, (uint32_t)(i ? 0x1100 + fn : JL_HOSTBRIDGE_ID) << 16 | JL_PCI_VENDOR, 4);
        put_le(d->cfg + 0x08, i ? 0x06000000 : 0x06000011, 4); /* class: host bridge; 0:0.0 rev 11 */
        d->cfg[0x0E] = i ? 0x80 : 0x00;
        if (fn == 0 && i) put_le(d->cfg + 0x98, 7, 4);    /* HT link 0 type: non-coherent, connected */
    }
    inited = 1;
}

/* ---- PCI configuration space (through CF8/CFC and ECAM) ---- */
static void cfg_rw(uint32_t bdf, uint32_t off, uint8_t *buf, int n, int wr)
{
    pcidev_t *d = NULL;
    for (int i = 0; i < 1 + 4 * JL_NODES; i++) if (pcidevs[i].bdf == bdf) d = &pcidevs[i];
    if (!d) { if (!wr) memset(buf, 0xFF, n); return; }
    if (!wr) { memcpy(buf, d->cfg + off, n); return; }
    memcpy(d->cfg + off, buf, n);
    /* DCT index/data pair on F2: writing the index at 0x98 moves data to or from dct[index] */
    if ((bdf & 7) == 2 && bdf >= 0x18 << 3 && off < 0x9C && off + n > 0x98) {
        int c0 = (int)((bdf >> 3) - 0x18) * JL_CORES_PER_NODE;
        uint32_t v = (uint32_t)get_le(d->cfg + 0x98, 4), idx = v & 0x3FFFFFFF;
        if (v & 0x40000000) reg_set(c0, T_DCT, idx, get_le(d->cfg + 0x9C, 4));
        else put_le(d->cfg + 0x9C, reg_get(c0, T_DCT, idx), 4);
        put_le(d->cfg + 0x98, v | 0x80000000, 4);
    }
}

static void io_rw(uint64_t port, uint8_t *buf, int n, int wr)
{
    for (int i = 0; i < n; i++) {
        uint32_t p = (uint32_t)(port + i) & 0xFFFF;
        if (p >= 0xCFC && p <= 0xCFF) {
            int k = n - i < 4 - (int)(p & 3) ? n - i : 4 - (int)(p & 3);
            if (cf8 & 0x80000000) cfg_rw((cf8 >> 8) & 0xFFFF, (cf8 & 0xFC) + (p & 3), buf + i, k, wr);
            else if (!wr) memset(buf + i, 0xFF, k);
            i += k - 1;
        } else if (p >= 0xCF8 && p <= 0xCFB) {
            int sh = (int)(p & 3) * 8;
            if (wr) cf8 = (cf8 & ~(0xFFu << sh)) | (uint32_t)buf[i] << sh;
            else buf[i] = (uint8_t)(cf8 >> sh);
        } else if (wr) io[p] = buf[i];
        else buf[i] = io[p];
    }
}

/* ---- memory: sparse store with the ECAM window and the IOAPIC index/data pair mapped in ---- */
static void mem_rw(uint64_t a, uint8_t *buf, uint32_t n, int wr)
{
    while (n) {
        uint32_t k = 4 - (uint32_t)(a & 3), off = (uint32_t)(a & 3);
        if (k > n) k = n;
        if (a >= JL_ECAM_BASE && a < JL_ECAM_BASE + 0x10000000)
            cfg_rw((uint32_t)(a >> 12) & 0xFFFF, (uint32_t)(a & 0xFFF), buf, (int)k, wr);
        else if ((a & ~0x13ULL) == JL_IOAPIC_BASE) {
            uint32_t *r = (a & 0x10) ? &ioapic[ioregsel & 0x3F] : &ioregsel;
            uint8_t t[4];
            put_le(t, *r, 4);
            if (!wr) memcpy(buf, t + off, k);
            else { memcpy(t + off, buf, k); if (r != &ioapic[1]) *r = (uint32_t)get_le(t, 4); }
        } else
            for (uint32_t i = 0; i < k; i++) {
                uint8_t *p = mem_byte(a + i, wr);
                if (wr) { if (p) *p = buf[i]; } else buf[i] = p ? *p : 0;
            }
        a += k; buf += k; n -= k;
    }
}

/* ---- cache/TLB arrays (type 10) ---- */
/* The array address registers (by their low 32 bits) carry W (bit 63) over ArrayID, way, index and
 * bank. Writing one with W set stores the core's data latch in that entry; with W clear it loads
 * the entry into the latch. Every other type-10 register is a data register: it reads and writes
 * the latch. */
static int array_addr_reg(uint64_t a)
{
    uint32_t l = (uint32_t)a;
    return l == 0xC00121A0 || l == 0xC00121D4 || l == 0xC0012168 || l == 0xC0012100;
}
static void array_access(int c, uint64_t addr)
{
    uint64_t v = reg_get(c, T_ARRAY, addr), key = v & ~(1ULL << 63);
    if (v >> 63) reg_set(c, T_ENTRY, key, reg_get(c, T_ARRAY, 0));
    else reg_set(c, T_ARRAY, 0, reg_get(c, T_ENTRY, key));
}

/* ---- accesses on behalf of a CPU mask ---- */
static int check_mask(uint64_t mask)
{
    if (!(mask & ALL_MASK)) return E_ARGS;
    for (int c = 0; c < NCORES; c++)
        if ((mask >> c & 1) && !cores[c].halted) return E_GEN;   /* core not in HDT mode */
    return 0;
}
static int first_core(uint64_t mask) { for (int c = 0; c < NCORES; c++) if (mask >> c & 1) return c; return -1; }

static int rw_value(uint64_t mask, uint8_t type, uint64_t addr, uint8_t bits, uint64_t *val, int wr)
{
    int r = check_mask(mask);
    if (r) return r;
    if (type == T_MEM || type == T_IO) {
        int n = (bits + 7) / 8;
        uint8_t b[8];
        if (n < 1 || n > 8) return E_BITS;
        if (wr) put_le(b, *val, n);
        if (type == T_MEM) mem_rw(addr, b, (uint32_t)n, wr); else io_rw(addr, b, n, wr);
        if (!wr) *val = get_le(b, n);
        return 0;
    }
    uint64_t bm = (bits == 0 || bits >= 64) ? ~0ULL : (1ULL << bits) - 1;
    if (type == T_ARRAY && !array_addr_reg(addr)) addr = 0;   /* the data latch */
    if (!wr) { *val = reg_get(first_core(mask), type, addr) & bm; return 0; }
    for (int c = 0; c < NCORES; c++)
        if (mask >> c & 1) {
            reg_set(c, type, addr, (reg_get(c, type, addr) & ~bm) | (*val & bm));
            if (type == T_ARRAY && addr) array_access(c, addr);
        }
    return 0;
}

/* Un-halt a core. An enabled DR7 execute breakpoint (other than the current rIP) is "reached"
 * at once: the core halts again with rIP at it and its DR6.Bn bit set. */
static void resume(int c)
{
    if (!cores[c].halted) return;
    cores[c].halted = cores[c].dbreq = 0;
    uint64_t dr7 = reg_get(c, T_SR, 6), base = reg_get(c, T_SR, 0xA1);
    for (int i = 0; i < 4; i++) {
        uint64_t a = reg_get(c, T_SR, 2 + i);
        if (!(dr7 >> (2 * i) & 3) || (dr7 >> (16 + 4 * i) & 3) || a == base + reg_get(c, T_GPR, 9)) continue;
        reg_set(c, T_GPR, 9, a - base);
        reg_set(c, T_SR, 0x248, reg_get(c, T_SR, 0x248) | 1ULL << i);
        cores[c].halted = 1;
        return;
    }
}

/* ---- exports ---- */
static void enter(void) { pthread_mutex_lock(&mu); if (!inited) setup(); }
static int leave(int r) { pthread_mutex_unlock(&mu); if (r < 0) last_err = r; return r; }
#define ENTER(h) do { enter(); if (!(h)) return leave(E_UNINIT); } while (0)
#define EACH_CORE(mask, c) for (int c = 0; c < NCORES; c++) if ((mask) >> c & 1)
static char probe;   /* all handles name the one probe */

int _controlfp(int newval, int mask) { (void)newval; (void)mask; return 0; }
int JL_GetLastErrorCode(void) { return last_err; }

int JL_OpenDevice(uint8_t devType, void **ph)
{
    (void)devType;
    enter();
    if (!ph) return leave(E_ARGS);
    *ph = &probe;
    return leave(0);
}
int JL_OpenDeviceEx(OPENDEVICE_INFO info, void **ph)
{
    enter();
    if (!ph || info.DevIndex >= 1) return leave(E_GEN);   /* exactly one probe: index 0 */
    *ph = &probe;
    return leave(0);
}
int JL_CloseDevice(void *h) { ENTER(h); return leave(0); }
int JTAG_ConnectedToTarget(void *h) { ENTER(h); return leave(0); }
int JTAG_ResetTAP(void *h) { ENTER(h); return leave(0); }

int JL_GetDeviceInfo(void *h, DEVICE_INFO *di)
{
    ENTER(h);
    if (!di) return leave(E_ARGS);
    memset(di, 0, sizeof *di);
    di->DevType = JL_DEVTYPE;
    return leave(0);
}

int JL_Configuration(void *h, CTRL *c)
{
    ENTER(h);
    if (!c || c->OpType > 1) return leave(E_ARGS);
    if (c->OpType == 0) c->Value = jlcfg[c->Type]; else jlcfg[c->Type] = c->Value;
    c->IsSupported = 1;
    return leave(0);
}

int JTAG_GetNumberNodes(void *h, uint8_t *n)
{
    ENTER(h);
    if (!n) return leave(E_ARGS);
    *n = JL_NODES;
    return leave(0);
}

int JTAG_GetCPUMask(void *h, uint8_t node, uint8_t core, uint64_t *mask)
{
    ENTER(h);
    uint64_t m = 0;
    for (int n = 0; n < JL_NODES; n++)
        for (int c = 0; c < JL_CORES_PER_NODE; c++)
            if ((node == 255 || node == n) && (core == 255 || core == c)) m |= 1ULL << (n * JL_CORES_PER_NODE + c);
    if (!mask || !m) return leave(E_ARGS);
    *mask = m;
    return leave(0);
}

/* TAP data registers 0x10 and 0x11 are exchange registers (the old value is shifted out while
 * the new one is shifted in); every other command answers the IDCODE-like CPUID word. Exactly
 * numBits bits of data are shifted; the bits above them are left alone. */
int JTAG_TAPCommand(void *h, uint64_t mask, uint8_t cmd, uint64_t numBits, uint8_t *data, int32_t dataonly)
{
    (void)dataonly;
    ENTER(h);
    int c = first_core(mask & ALL_MASK);
    uint64_t nb = (numBits + 7) / 8, keep = numBits < 64 ? ~0ULL << numBits : 0, in, out;
    int k = nb > 8 ? 8 : (int)nb;
    if (c < 0 || (nb && !data)) return leave(E_ARGS);
    in = get_le(data, k);
    if (cmd == 0x10 || cmd == 0x11) {
        out = reg_get(c, T_TAP + cmd, 0);
        reg_set(c, T_TAP + cmd, 0, in & ~keep);
    } else
        out = (uint64_t)JL_CPUID << 12 | 1;
    put_le(data, (in & keep) | (out & ~keep), k);
    for (uint64_t i = 64; i < numBits; i++) data[i / 8] &= (uint8_t)~(1 << i % 8);
    return leave(0);
}

int JTAG_GetVersionInfo(void *h, uint64_t *v)
{
    ENTER(h);
    if (!v) return leave(E_ARGS);
    *v = (uint64_t)JL_FIRMWARE << 16 | JL_CONNECTOR;
    return leave(0);
}

static int all_flag(uint64_t mask, int32_t *b, int dbreq)
{
    if (!b || !(mask & ALL_MASK)) return E_ARGS;
    *b = 1;
    EACH_CORE(mask & ALL_MASK, c) if (!(dbreq ? cores[c].dbreq : cores[c].halted)) *b = 0;
    return 0;
}
int HDT_GetDBRdyAsserted(void *h, uint64_t mask, int32_t *b) { ENTER(h); return leave(all_flag(mask, b, 0)); }
int HDT_GetDBReqAsserted(void *h, uint64_t mask, int32_t *b) { ENTER(h); return leave(all_flag(mask, b, 1)); }

int HDT_AssertDBReq(void *h, uint64_t mask, int32_t asserted)
{
    ENTER(h);
    if (!(mask & ALL_MASK)) return leave(E_ARGS);
    EACH_CORE(mask & ALL_MASK, c) {
        cores[c].dbreq = asserted != 0;
        if (asserted) cores[c].halted = 1;
    }
    return leave(0);
}

int HDT_EnterHDTMode(void *h, uint64_t mask)
{
    ENTER(h);
    if (!(mask & ALL_MASK)) return leave(E_ARGS);
    EACH_CORE(mask & ALL_MASK, c) cores[c].halted = 1;
    return leave(0);
}

int HDT_Misc(void *h, uint64_t mask, uint64_t sub)
{
    ENTER(h);
    mask &= ALL_MASK;
    if (!mask || sub > 10) return leave(E_ARGS);
    EACH_CORE(mask, c) switch (sub) {
    case 1:   /* RESET: back to the reset state; halts again if CPU-reset detect is enabled */
        seed_core(c);
        cores[c].dbreq = 0;
        cores[c].halted = fctl[0].enabled;
        if (fctl[0].enabled) fctl[0].latch = 1;
        break;
    case 5:   /* SINGLE_STEP: stays halted, DR6.BS set */
        if (cores[c].halted) reg_set(c, T_SR, 0x248, reg_get(c, T_SR, 0x248) | 0x4000);
        break;
    case 7: case 8: case 9: break;   /* BP setup, TLB flush, WBINVD: nothing to model */
    default: resume(c);              /* 0 RESUME_EIP, 2 INIT, 3 SMI, 4 RSM, 6 RESUME, 10 RESUME_DBREQ */
    }
    return leave(0);
}

int HDT_Read(void *h, uint64_t mask, uint8_t type, uint64_t addr, uint8_t bits, uint64_t *val)
{
    ENTER(h);
    return leave(val ? rw_value(mask, type, addr, bits, val, 0) : E_ARGS);
}
int HDT_Write(void *h, uint64_t mask, uint8_t type, uint64_t addr, uint8_t bits, uint64_t val)
{
    ENTER(h);
    return leave(rw_value(mask, type, addr, bits, &val, 1));
}

static int block(void *h, uint64_t mask, uint64_t addr, uint32_t *n, uint8_t *buf, int wr)
{
    ENTER(h);
    if (!n || (*n && !buf)) return leave(E_ARGS);
    int r = check_mask(mask);
    if (r) { *n = 0; return leave(r); }
    mem_rw(addr, buf, *n, wr);   /* every address type on block calls is memory */
    return leave(0);
}
int HDT_ReadBlock(void *h, uint64_t mask, uint8_t type, uint64_t addr, uint32_t *n, uint8_t *buf)
{ (void)type; return block(h, mask, addr, n, buf, 0); }
int HDT_WriteBlock(void *h, uint64_t mask, uint8_t type, uint64_t addr, uint32_t *n, uint8_t *buf)
{ (void)type; return block(h, mask, addr, n, buf, 1); }

int HDT_DoBatch(void *h, BatchElement *e, int n)
{
    ENTER(h);
    int r = 0;
    if (n > 0 && !e) return leave(E_ARGS);
    for (int i = 0; i < n; i++) {
        e[i].Result = e[i].OpType > 1 ? E_ARGS
            : rw_value(e[i].CPUMask, e[i].AddrType, e[i].Address, e[i].sizeInBits, &e[i].Value, e[i].OpType);
        if (e[i].Result && !r) r = e[i].Result;
    }
    return leave(r);
}

/* FuncType: 0 CPU reset detect, 1 first DBRdy node, 2 trigger in, 3 force trigger out,
 * 4 trigger out on DBRdy. OpType: 0 GET, 1 SET, 2 ENABLE, 3 CLEAR. */
int HDT_FunctionControl(void *h, CTRL *f)
{
    ENTER(h);
    if (!f || f->Type > 4 || f->OpType > 3) return leave(E_ARGS);
    f->IsSupported = 1;
    if (f->OpType == 0 && f->Type == 1) {
        f->Value = 255;                                /* 255: no node halted */
        for (int c = NCORES - 1; c >= 0; c--)
            if (cores[c].halted) f->Value = (uint64_t)(c / JL_CORES_PER_NODE);
    } else if (f->OpType == 0) f->Value = fctl[f->Type].latch;
    else if (f->OpType == 3) fctl[f->Type].latch = 0;
    else fctl[f->Type].enabled = f->Value != 0;   /* SET / ENABLE (SET of type 3 is a pulse) */
    return leave(0);
}

/* cfg: 0..2 retry counts (registers, memory, IO), 3 trigger-in polarity, 4 trigger-out polarity */
int HDT_Configuration(void *h, uint8_t op, uint8_t cfg, uint64_t *val)
{
    ENTER(h);
    if (!val || cfg > 4 || op > 1) return leave(E_ARGS);
    if (op == 0) *val = hdtcfg[cfg]; else hdtcfg[cfg] = *val;
    return leave(0);
}
