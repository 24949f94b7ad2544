/* Stand-in for HDTDisASM.dll (x86 disassembler): a thin shim over libcapstone,
 * which decodes; ModRM/SIB/register numbers and displacements are read from the raw bytes here. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>
#include <capstone/capstone.h>

#define MAX_INSN 15

typedef struct {
    csh cs;
    cs_insn *insn;
    int dbit, longmode;
    int ok;                 /* last decode succeeded */
    uint8_t bytes[MAX_INSN];
    int len;
    int opcodePos;          /* index of the first opcode byte after prefixes */
} Disasm;

/* Operand kinds the C# expects (OPERAND_TYPE). */
enum { OP_REGISTER, OP_IMMEDIATE, OP_MEMORY, OP_PCRELATIVE, OP_NONE };

void *DISASM_Create(void)
{
    Disasm *d = calloc(1, sizeof *d);
    if (!d)
        return NULL;
    if (cs_open(CS_ARCH_X86, CS_MODE_16, &d->cs) != CS_ERR_OK) {
        free(d);
        return NULL;
    }
    cs_option(d->cs, CS_OPT_SYNTAX, CS_OPT_SYNTAX_MASM);
    cs_option(d->cs, CS_OPT_DETAIL, CS_OPT_ON);
    d->insn = cs_malloc(d->cs);
    return d;
}

void DISASM_Destroy(void *h)
{
    Disasm *d = h;
    if (!d)
        return;
    cs_free(d->insn, 1);
    cs_close(&d->cs);
    free(d);
}

void DISASM_SetDbit(void *h, int dbit) { ((Disasm *)h)->dbit = dbit; }
void DISASM_SetLongMode(void *h, int longmode) { ((Disasm *)h)->longmode = longmode; }

static int is_prefix(const Disasm *d, uint8_t b)
{
    switch (b) {
    case 0x66: case 0x67: case 0xF0: case 0xF2: case 0xF3:
    case 0x2E: case 0x36: case 0x3E: case 0x26: case 0x64: case 0x65:
        return 1;
    }
    return d->longmode && (b & 0xF0) == 0x40; /* REX */
}

/* Decodes one instruction from at most 15 bytes at buf; on failure ok = 0 and len = 1. */
static void decode(Disasm *d, const uint8_t *buf, uint64_t rip)
{
    const uint8_t *code = d->bytes;
    size_t size = MAX_INSN;
    uint64_t addr = rip;

    memcpy(d->bytes, buf, MAX_INSN);
    cs_option(d->cs, CS_OPT_MODE, d->longmode ? CS_MODE_64 : d->dbit ? CS_MODE_32 : CS_MODE_16);
    d->ok = cs_disasm_iter(d->cs, &code, &size, &addr, d->insn);
    d->len = d->ok ? d->insn->size : 1;
    d->opcodePos = 0;
    while (d->ok && d->opcodePos < d->len - 1 && is_prefix(d, d->bytes[d->opcodePos]))
        d->opcodePos++;
}

static const cs_x86 *x86(const Disasm *d) { return &d->insn->detail->x86; }

/* MASM writes a 0 before hex numbers that begin with a-f ("0ffh"); the C# looks for the bare
 * lowercase hex followed by 'h', so that 0 is dropped. */
static void drop_masm_zero(char *s)
{
    char *w = s;
    for (char *r = s; *r; r++) {
        if (r[0] == '0' && (r == s || !isalnum((unsigned char)r[-1])) && r[1] >= 'a' && r[1] <= 'f') {
            const char *e = r + 1;
            while (isxdigit((unsigned char)*e))
                e++;
            if (*e == 'h' && !isalnum((unsigned char)e[1]))
                continue;
        }
        *w++ = *r;
    }
    *w = 0;
}

void DISASM_Disassemble(void *h, const uint8_t *buf, uint64_t rip, char *out)
{
    Disasm *d = h;
    decode(d, buf, rip);
    out[0] = 0;
    if (!d->ok)
        return;
    if (d->insn->op_str[0])
        snprintf(out, 2048, "%s %s", d->insn->mnemonic, d->insn->op_str);
    else
        snprintf(out, 2048, "%s", d->insn->mnemonic);
    drop_masm_zero(out);
}

void DISASM_Decode(void *h, const uint8_t *buf) { decode(h, buf, 0); }

int DISASM_GetLength(void *h) { return ((Disasm *)h)->len; }

int DISASM_IsLongopcode(void *h)
{
    Disasm *d = h;
    return d->ok && d->bytes[d->opcodePos] == 0x0F;
}

uint8_t DISASM_GetOpcode(void *h)
{
    Disasm *d = h;
    if (!d->ok)
        return 0;
    return d->bytes[d->opcodePos] == 0x0F ? d->bytes[d->opcodePos + 1] : d->bytes[d->opcodePos];
}

int DISASM_HasModrm(void *h)
{
    Disasm *d = h;
    return d->ok && x86(d)->encoding.modrm_offset != 0;
}

static uint8_t modrm(Disasm *d) { return DISASM_HasModrm(d) ? x86(d)->modrm : 0; }
static int addr16(Disasm *d) { return x86(d)->addr_size == 2; }
static int mem_modrm(Disasm *d) { return DISASM_HasModrm(d) && (modrm(d) >> 6) != 3; }

uint8_t DISASM_GetModrmReg(void *h) { return (modrm(h) >> 3) & 7; }

int DISASM_HasSib(void *h)
{
    Disasm *d = h;
    return mem_modrm(d) && !addr16(d) && (modrm(d) & 7) == 4;
}

uint8_t DISASM_GetSibScale(void *h) { return DISASM_HasSib(h) ? x86(h)->sib >> 6 : 0; }

/* Base and index of the ModRM memory operand as x86 register numbers (0 rAX ... 15 R15), -1 = none. */
static void base_index(Disasm *d, int *base, int *index)
{
    static const int8_t b16[8] = { 3, 3, 5, 5, 6, 7, 5, 3 }, i16[8] = { 6, 7, 6, 7, -1, -1, -1, -1 };
    uint8_t m = modrm(d), mod = m >> 6, rm = m & 7, rex = x86(d)->rex, sib = x86(d)->sib;

    *base = *index = -1;
    if (!mem_modrm(d))
        return;
    if (addr16(d)) {
        *base = (mod == 0 && rm == 6) ? -1 : b16[rm];
        *index = i16[rm];
    } else if (rm == 4) {
        int idx = ((sib >> 3) & 7) | ((rex & 2) << 2);
        *base = (mod == 0 && (sib & 7) == 5) ? -1 : (sib & 7) | ((rex & 1) << 3);
        *index = idx == 4 ? -1 : idx;
    } else if (!(mod == 0 && rm == 5)) {
        *base = rm | ((rex & 1) << 3);
    }
}

int DISASM_HasBase(void *h) { int b, i; base_index(h, &b, &i); return b >= 0; }
int DISASM_HasIndex(void *h) { int b, i; base_index(h, &b, &i); return i >= 0; }
int DISASM_GetBaseRegister(void *h) { int b, i; base_index(h, &b, &i); return b; }
int DISASM_GetIndexRegister(void *h) { int b, i; base_index(h, &b, &i); return i; }

int DISASM_GetNumOperands(void *h)
{
    Disasm *d = h;
    return d->ok ? x86(d)->op_count : 0;
}

static int is_relative_branch(Disasm *d)
{
    return cs_insn_group(d->cs, d->insn, CS_GRP_BRANCH_RELATIVE);
}

int DISASM_GetOperandType(void *h, int i)
{
    Disasm *d = h;
    const cs_x86_op *op;
    if (i < 0 || i >= DISASM_GetNumOperands(d))
        return OP_NONE;
    op = &x86(d)->operands[i];
    switch (op->type) {
    case X86_OP_REG: return OP_REGISTER;
    case X86_OP_IMM: return is_relative_branch(d) ? OP_PCRELATIVE : OP_IMMEDIATE;
    case X86_OP_MEM: return op->mem.base == X86_REG_RIP ? OP_PCRELATIVE : OP_MEMORY;
    default: return OP_NONE;
    }
}

/* x86 number (0-15) of a general register of any width, -1 for other registers. */
static int gpr_number(csh cs, x86_reg reg)
{
    static const char *names[16][4] = {
        { "rax", "eax", "ax", "al" }, { "rcx", "ecx", "cx", "cl" }, { "rdx", "edx", "dx", "dl" },
        { "rbx", "ebx", "bx", "bl" }, { "rsp", "esp", "sp", "spl" }, { "rbp", "ebp", "bp", "bpl" },
        { "rsi", "esi", "si", "sil" }, { "rdi", "edi", "di", "dil" },
        { "r8", "r8d", "r8w", "r8b" }, { "r9", "r9d", "r9w", "r9b" }, { "r10", "r10d", "r10w", "r10b" },
        { "r11", "r11d", "r11w", "r11b" }, { "r12", "r12d", "r12w", "r12b" },
        { "r13", "r13d", "r13w", "r13b" }, { "r14", "r14d", "r14w", "r14b" },
        { "r15", "r15d", "r15w", "r15b" },
    };
    static const char *high[4] = { "ah", "ch", "dh", "bh" }; /* parts of rAX..rBX */
    const char *name = reg == X86_REG_INVALID ? NULL : cs_reg_name(cs, reg);
    if (!name)
        return -1;
    for (int n = 0; n < 16; n++)
        for (int w = 0; w < 4; w++)
            if (!strcmp(name, names[n][w]))
                return n;
    for (int n = 0; n < 4; n++)
        if (!strcmp(name, high[n]))
            return n;
    return -1;
}

/* Register of a register operand, or the address register of a memory operand without ModRM
 * (string instructions, xlat); -1 otherwise, e.g. for moffs operands. */
int DISASM_GetRegister(void *h, int i)
{
    Disasm *d = h;
    const cs_x86_op *op;
    if (i < 0 || i >= DISASM_GetNumOperands(d))
        return -1;
    op = &x86(d)->operands[i];
    if (op->type == X86_OP_REG)
        return gpr_number(d->cs, op->reg);
    if (op->type == X86_OP_MEM)
        return gpr_number(d->cs, op->mem.base);
    return -1;
}

/* Sign-extends the n little-endian bytes at p. */
static int64_t sext(const uint8_t *p, int n)
{
    uint64_t v = 0;
    for (int k = n - 1; k >= 0; k--)
        v = (v << 8) | p[k];
    return n >= 8 ? (int64_t)v : (int64_t)(v << (64 - 8 * n)) >> (64 - 8 * n);
}

int DISASM_HasDisplacement(void *h)
{
    Disasm *d = h;
    if (!d->ok)
        return 0;
    if (is_relative_branch(d))
        return x86(d)->encoding.imm_size > 0 && x86(d)->encoding.imm_size <= 4;
    return x86(d)->encoding.disp_offset != 0;
}

/* ModRM or moffs displacement, or for relative branches the offset from the next instruction. */
uint64_t DISASM_GetDisplacement(void *h)
{
    Disasm *d = h;
    const cs_x86_encoding *e;
    if (!DISASM_HasDisplacement(d))
        return 0;
    e = &x86(d)->encoding;
    if (is_relative_branch(d))
        return (uint64_t)sext(d->bytes + e->imm_offset, e->imm_size);
    return (uint64_t)sext(d->bytes + e->disp_offset, e->disp_size);
}

/* Absolute address of a moffs memory operand (no ModRM, no base or index register). */
uint64_t DISASM_GetImmediate(void *h)
{
    Disasm *d = h;
    if (!d->ok || DISASM_HasModrm(d))
        return 0;
    for (int i = 0; i < x86(d)->op_count; i++) {
        const cs_x86_op *op = &x86(d)->operands[i];
        if (op->type == X86_OP_MEM && op->mem.base == X86_REG_INVALID && op->mem.index == X86_REG_INVALID) {
            int bits = 8 * x86(d)->addr_size;
            uint64_t v = (uint64_t)op->mem.disp;
            return bits >= 64 ? v : v & ((1ULL << bits) - 1);
        }
    }
    return 0;
}
