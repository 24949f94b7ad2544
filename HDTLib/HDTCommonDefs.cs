/*
 * Declares shared enums for display width, grid cell state, physical access type, grid columns and
 * breakpoint icons, plus the delegate a grid raises with text about the activated cell.
 */
using System;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.Disassembly;
using LANLETRA.HDT.HDTLib.Memory;
using REGISTER = LANLETRA.HDT.Functions.Registers.Register;

namespace LANLETRA.HDT.HDTLib
{
    public enum DataDisplayType
    {
        DISP_8BIT = 8,
        DISP_16BIT = 16,
        DISP_32BIT = 32,
        DISP_64BIT = 64,
        DISP_80BIT = 80,
        DISP_96BIT = 96,
        DISP_128BIT = 128,
        /// <summary>
        /// DISP_NORMAL is 129, one past the widest width of 128, so it equals no bit-width value.
        /// </summary>
        DISP_NORMAL = 129,
    }

    public enum HDTGridState
    {
        NORMAL = 0,
        NOT_APPLICABLE = 1,
        READONLY = 2
    }

    public enum PHYS_TYPE
    {
        CACHE_DRAM = 0,
        UNC_DRAM = 1,
        WRTBK_DRAM = 2,
        PCI_BUS_MEM = 3,
        AUTO = 4,

        /// <summary>
        /// NUM_ITEMS is 5, the count of the access types above it, AUTO included.
        /// </summary>
        NUM_ITEMS
    }

}

namespace LANLETRA.HDT.HDTLib.Memory
{
    public delegate void GridCellActivated(HDTGridControl sender, 
            string currCellInfo);

    /// <summary>
    /// identifies the Memory grid columns
    /// </summary>
    public enum MemDumpCOL
    {
        /// <summary>
        /// Column numbers start at 1 rather than 0.
        /// </summary>
        BP = 1,
        ADDR = 2,
        OBJL = 3,
    }
}

namespace LANLETRA.HDT.HDTLib.Disassembly
{
    internal enum BP_ICON
    {
        NONE = -1,

        /// <summary>
        /// From ARROW on, each icon without an arrow has an odd value and its arrow variant has the
        /// next even value, e.g. HW_ENA is 3 and HW_ENA_ARROW is 4.
        /// </summary>
        ARROW = 0,
        HW_DIS = 1,
        HW_DIS_ARROW,
        HW_ENA,
        HW_ENA_ARROW,

        HW_DIS_SW_ENA,
        HW_DIS_SW_ENA_ARROW,
        HW_ENA_SW_DIS,
        HW_ENA_SW_DIS_ARROW,
        HW_SW_DIS,

        HW_SW_DIS_ARROW,
        HW_SW_ENA,
        HW_SW_ENA_ARROW,
        SW_DIS,
        SW_DIS_ARROW,

        SW_ENA,
        SW_ENA_ARROW,
    }

    /// <summary>
    /// Disassembly grid columns
    /// </summary>
    public enum DisasmCOL
    {
        BP = 1,
        ADDR,
        OPCODE,
        MNEMONIC,
        CODE,
        CODE_SIZE
    }
}
