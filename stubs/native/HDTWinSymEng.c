/* Stand-in for HDTWinSymEng.dll (Windows PDB symbol engine): no PDB reader
 * exists here, so no symbol file is ever found and no symbol is ever answered. */
#include <stdint.h>
#include <stdlib.h>

#define SE_MAX_PATH 260

typedef struct {
    char Name[260];
    uint32_t SymbolRVA;
    uint32_t SymbolDisplacement;
} SESYMBOL;

/* The handle holds no state: no symbol file is ever loaded. */
void *SymEng_Create(void) { return calloc(1, 1); }

void SymEng_Destroy(void *h) { free(h); }

int SymEng_GetMaxPath(void) { return SE_MAX_PATH; }

int SymEng_FindPdbFullPath(void *h, const char *pdbFileName, char *fullPath, uint32_t pathSize,
                           const char *searchPath)
{
    (void)h; (void)pdbFileName; (void)searchPath;
    if (fullPath && pathSize)
        fullPath[0] = 0;
    return 0;
}

void SymEng_Cleanup(void *h) { (void)h; }

int SymEng_InitializeForPDBFile(void *h, const char *pdbFilePath, uint64_t modBase, uint32_t modSize,
                                int lineInfo, const char *searchPath)
{
    (void)h; (void)pdbFilePath; (void)modBase; (void)modSize; (void)lineInfo; (void)searchPath;
    return 0;
}

int SymEng_GetSymbolFromAddress(void *h, uint32_t addressRVA, SESYMBOL *symbol)
{
    (void)h; (void)addressRVA; (void)symbol;
    return 0;
}
