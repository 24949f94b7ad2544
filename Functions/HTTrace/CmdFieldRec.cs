/*
 * Describes how raw command bits split into named fields. Each CmdFieldRec names an inclusive bit
 * range and says whether it is Shown or Hidden. CmdSubField groups shared CmdFieldRec instances
 * into one ordered array per command layout. The coherent layouts use node and unit fields. The
 * non-coherent (_NC) layouts reuse the same bit positions under UnitId, SeqId, Isoc and Brdg
 * names. Every array holds references to the same static CmdFieldRec objects, so a change to one
 * stock field's bits shows in every layout that lists it.
 */
using System;
namespace LANLETRA.HDT.Functions.HTTrace
{
    #region LoweWe CmdField Decodings
    /// <summary>
    /// Only static data is held here. The arrays are filled from CmdFieldRec's static fields when
    /// this class is first touched. A later reassignment of a CmdFieldRec static is not seen by
    /// arrays that were already built.
    /// </summary>
    public class CmdSubField
    {
        #region Bit Field Names
        /// <summary>
        /// Some of these strings equal the Name of a stock field. "Addr" matches both Address26 and
        /// Address27, so a name lookup cannot tell those two apart.
        /// </summary>
        public const string SrcTag = "SrcTag";
        public const string DstNode = "DstNode";
        public const string DstUnit = "DstUnit";
        public const string TgtNode = "TgtNode";
        public const string TgtUnit = "TgtUnit";
        public const string SrcNode = "SrcNode";
        public const string SrcUnit = "SrcUnit";
        public const string Addr = "Addr";
        public const string UnitId = "UnitId";
        public const string SeqIdHi = "SeqId[3:2]";
        public const string SeqIdLo = "SeqId[1:0]";
        #endregion
        #region Command Fields
        /// <summary>
        /// Holds only the Cmd field, bits 0 to 5, and nothing else of the command.
        /// </summary>
        public static CmdFieldRec[] CommandComp = new CmdFieldRec[] { CmdFieldRec.Cmd };
        public static CmdFieldRec[] CommandAll = new CmdFieldRec[] { CmdFieldRec.Cmd, CmdFieldRec.Address26 };
        /// <summary>
        /// Lists the fields in ascending StartBit order, with Address26 last among the numbered
        /// fields. The Hidden encoding fields follow, and their bits 0 to 2 fall inside Cmd's range
        /// 0 to 5.
        /// </summary>
        public static CmdFieldRec[] CommandSizedWr = new CmdFieldRec[]{ CmdFieldRec.Cmd, 
        CmdFieldRec.SrcUnit, CmdFieldRec.SrcNode, CmdFieldRec.DstUnit, CmdFieldRec.DstNode, 
        CmdFieldRec.SrcTag, CmdFieldRec.Compat, CmdFieldRec.Mask_Count, CmdFieldRec.Address26, 
        CmdFieldRec.EncCNC, CmdFieldRec.EncNormIsoc, CmdFieldRec.EncByteDword
        };
        /// <summary>
        /// Matches CommandSizedWr except for the added EncPassNotPass field at bit 3.
        /// </summary>
        public static CmdFieldRec[] CommandSizedRd = new CmdFieldRec[]{ CmdFieldRec.Cmd, 
        CmdFieldRec.SrcUnit, CmdFieldRec.SrcNode, CmdFieldRec.DstUnit, CmdFieldRec.DstNode, 
        CmdFieldRec.SrcTag, CmdFieldRec.Compat, CmdFieldRec.Mask_Count, CmdFieldRec.Address26, 
        CmdFieldRec.EncCNC, CmdFieldRec.EncNormIsoc, CmdFieldRec.EncByteDword, CmdFieldRec.EncPassNotPass
        };
        /// <summary>
        /// Uses Address27 rather than Address26, so the address starts at bit 27. Bits 21 to 26 are
        /// covered by no field in this layout.
        /// </summary>
        public static CmdFieldRec[] CommandCacheBlockReq = new CmdFieldRec[]{ CmdFieldRec.Cmd, 
        CmdFieldRec.SrcUnit, CmdFieldRec.SrcNode, CmdFieldRec.DstUnit, CmdFieldRec.DstNode, 
            CmdFieldRec.SrcTag, CmdFieldRec.Address27 
        };
        /// <summary>
        /// Count takes bits 22 to 25, and the address starts at bit 27, so bit 26 is covered by no
        /// field here.
        /// </summary>
        public static CmdFieldRec[] CommandAtomicRMW = new CmdFieldRec[]{ CmdFieldRec.Cmd, 
        CmdFieldRec.SrcUnit, CmdFieldRec.SrcNode, CmdFieldRec.DstUnit, CmdFieldRec.DstNode, 
            CmdFieldRec.SrcTag, CmdFieldRec.Compat, CmdFieldRec.Count, CmdFieldRec.Address27
        };
        /// <summary>
        /// NextState takes bits 25 and 26, which is why the address here is Address27. Using
        /// Address26 would overlap bit 26.
        /// </summary>
        public static CmdFieldRec[] CommandProbe = new CmdFieldRec[]{CmdFieldRec.Cmd,
        CmdFieldRec.SrcUnit, CmdFieldRec.SrcNode, CmdFieldRec.TgtUnit, CmdFieldRec.TgtNode,
        CmdFieldRec.SrcTag, CmdFieldRec.MD, CmdFieldRec.RD, CmdFieldRec.NextState,
        CmdFieldRec.Address27, CmdFieldRec.EncRespSrcTgt
        };
        /// <summary>
        /// Target fields sit in the same bits as DstUnit and DstNode, 11 to 15, under different
        /// names.
        /// </summary>
        public static CmdFieldRec[] CommandBroadcast = new CmdFieldRec[]{CmdFieldRec.Cmd, 
        CmdFieldRec.SrcUnit, CmdFieldRec.SrcNode, CmdFieldRec.TgtUnit, CmdFieldRec.TgtNode,
        CmdFieldRec.SrcTag, CmdFieldRec.Address26, CmdFieldRec.EncRespNoResp
        };
        /// <summary>
        /// Error sits at bit 21, the same bit that Compat uses in the request layouts.
        /// </summary>
        public static CmdFieldRec[] CommandProbeResp = new CmdFieldRec[]{CmdFieldRec.Cmd, 
        CmdFieldRec.SrcUnit, CmdFieldRec.SrcNode, CmdFieldRec.DstUnit, CmdFieldRec.DstNode, 
        CmdFieldRec.SrcTag, CmdFieldRec.Error, CmdFieldRec.NXA, CmdFieldRec.Shrd
        };
        /// <summary>
        /// Cancel at bit 26 and Shrd at bit 31 make this the widest response layout. Its fields run
        /// in ascending order from bit 0 to bit 31.
        /// </summary>
        public static CmdFieldRec[] CommandReadResp = new CmdFieldRec[]{CmdFieldRec.Cmd, 
        CmdFieldRec.SrcUnit, CmdFieldRec.SrcNode, CmdFieldRec.DstUnit, CmdFieldRec.DstNode, 
        CmdFieldRec.SrcTag, CmdFieldRec.Error, CmdFieldRec.Count, CmdFieldRec.Cancel, 
        CmdFieldRec.NXA, CmdFieldRec.Prb, CmdFieldRec.Shrd
        };
        public static CmdFieldRec[] CommandTargetDone = new CmdFieldRec[]{CmdFieldRec.Cmd, 
        CmdFieldRec.SrcUnit, CmdFieldRec.SrcNode, CmdFieldRec.DstUnit, CmdFieldRec.DstNode, 
        CmdFieldRec.SrcTag, CmdFieldRec.Error, CmdFieldRec.NXA
        };
        /// <summary>
        /// WrC and Shrd both map to bit 31, so this layout and the read response read the same bit
        /// under different names.
        /// </summary>
        public static CmdFieldRec[] CommandSourceDone = new CmdFieldRec[]{CmdFieldRec.Cmd, 
        CmdFieldRec.SrcUnit, CmdFieldRec.SrcNode, CmdFieldRec.DstUnit, CmdFieldRec.DstNode, 
        CmdFieldRec.SrcTag, CmdFieldRec.Error, CmdFieldRec.Cancel, CmdFieldRec.NXA, 
        CmdFieldRec.WrC
        };
        public static CmdFieldRec[] CommandTargetStart = new CmdFieldRec[]{CmdFieldRec.Cmd, 
        CmdFieldRec.SrcUnit, CmdFieldRec.SrcNode, CmdFieldRec.DstUnit, CmdFieldRec.DstNode,
        CmdFieldRec.SrcTag, CmdFieldRec.Error, CmdFieldRec.NXA
        };
        public static CmdFieldRec[] CommandMemCancel = new CmdFieldRec[]{CmdFieldRec.Cmd, 
        CmdFieldRec.SrcUnit, CmdFieldRec.SrcNode, CmdFieldRec.DstUnit, CmdFieldRec.DstNode,
        CmdFieldRec.SrcTag, CmdFieldRec.Error, CmdFieldRec.NXA
        };
        // did one set of all the Non-Coherent Commands; some have no counterparts for Coherent
        public static CmdFieldRec[] CommandSizedWr_NC = new CmdFieldRec[]{ CmdFieldRec.Cmd, 
        CmdFieldRec.SeqId3_2, CmdFieldRec.UnitId, CmdFieldRec.SeqId1_0, CmdFieldRec.PsPw, CmdFieldRec.SrcTag,
        CmdFieldRec.Compat, CmdFieldRec.Mask_Count, CmdFieldRec.Address26, 
        CmdFieldRec.EncCNC, CmdFieldRec.EncNormIsoc, CmdFieldRec.EncByteDword
        };
        /// <summary>
        /// Only EncPassNotPass at bit 3 is added to the non-coherent sized write layout.
        /// </summary>
        public static CmdFieldRec[] CommandSizedRd_NC = new CmdFieldRec[]{ CmdFieldRec.Cmd, 
        CmdFieldRec.SeqId3_2, CmdFieldRec.UnitId, CmdFieldRec.SeqId1_0, CmdFieldRec.PsPw, CmdFieldRec.SrcTag,
        CmdFieldRec.Compat, CmdFieldRec.Mask_Count, CmdFieldRec.Address26, 
        CmdFieldRec.EncCNC, CmdFieldRec.EncNormIsoc, CmdFieldRec.EncByteDword, CmdFieldRec.EncPassNotPass
        };
        /// <summary>
        /// Count at bits 22 to 25 together with Address27 leaves bit 26 uncovered, as in the
        /// coherent atomic layout.
        /// </summary>
        public static CmdFieldRec[] CommandAtomicRMW_NC = new CmdFieldRec[]{ CmdFieldRec.Cmd, 
        CmdFieldRec.SeqId3_2, CmdFieldRec.UnitId, CmdFieldRec.SeqId1_0, CmdFieldRec.PsPw, CmdFieldRec.SrcTag,
        CmdFieldRec.Compat, CmdFieldRec.Count, CmdFieldRec.Address27
        };
        public static CmdFieldRec[] CommandFlush_NC = new CmdFieldRec[]{ CmdFieldRec.Cmd, 
        CmdFieldRec.SeqId3_2, CmdFieldRec.UnitId, CmdFieldRec.SeqId1_0, CmdFieldRec.PsPw, CmdFieldRec.SrcTag
        };
        /// <summary>
        /// Of the non-coherent request layouts, this one alone has no SrcTag. Its last field is
        /// PsPw at bit 15.
        /// </summary>
        public static CmdFieldRec[] CommandFence_NC = new CmdFieldRec[]{ CmdFieldRec.Cmd, 
        CmdFieldRec.SeqId3_2, CmdFieldRec.UnitId, CmdFieldRec.SeqId1_0, CmdFieldRec.PsPw
        };
        public static CmdFieldRec[] CommandBroadcast_NC = new CmdFieldRec[]{ CmdFieldRec.Cmd, 
        CmdFieldRec.SeqId3_2, CmdFieldRec.UnitId, CmdFieldRec.SeqId1_0, CmdFieldRec.PsPw,
        CmdFieldRec.SrcTag, CmdFieldRec.Address26
        };
        /// <summary>
        /// Isoc takes only bit 7, so bit 6 is covered by no field in this layout. UnitId spans bits
        /// 8 to 12, where the coherent layouts place SrcNode and DstUnit.
        /// </summary>
        public static CmdFieldRec[] CommandReadResp_NC = new CmdFieldRec[]{ CmdFieldRec.Cmd, 
        CmdFieldRec.Isoc, CmdFieldRec.UnitId, CmdFieldRec.Brdg, CmdFieldRec.PsPw, CmdFieldRec.SrcTag, CmdFieldRec.Error, 
        CmdFieldRec.Count, CmdFieldRec.NXA
        };
        public static CmdFieldRec[] CommandTargetDone_NC = new CmdFieldRec[]{ CmdFieldRec.Cmd, 
        CmdFieldRec.Isoc, CmdFieldRec.UnitId, CmdFieldRec.Brdg, CmdFieldRec.PsPw, CmdFieldRec.SrcTag,
        CmdFieldRec.Error, CmdFieldRec.Count, CmdFieldRec.NXA
        };
        /// <summary>
        /// Like CommandComp, this holds just the Cmd field.
        /// </summary>
        public static CmdFieldRec[] CommandSync = new CmdFieldRec[] { CmdFieldRec.Cmd };
        #endregion
    }
    /// <summary>
    /// Bit ranges are inclusive on both ends. Many stock fields overlap, such as Count and
    /// Mask_Count at 22 to 25, and Compat and Error at 21, so which one applies depends on the
    /// layout array in use.
    /// </summary>
    public class CmdFieldRec
    {
        public CmdDisplayable DisplayType;
        public string Name;
        public string Description;
        /// <summary>
        /// The stock fields keep StartBit at or below EndBit. The constructor does not check this.
        /// </summary>
        public int StartBit;
        public int EndBit;

        #region Stock Bit Fields
        /// <summary>
        /// A public static non-readonly field. Editing its members changes every layout that holds
        /// it.
        /// </summary>
        public static CmdFieldRec Cmd = new CmdFieldRec(CmdDisplayable.Shown, "Cmd", "", 0, 5);
        public static CmdFieldRec SrcUnit = new CmdFieldRec(CmdDisplayable.Shown, "SrcUnit", "", 6, 7);
        public static CmdFieldRec SrcNode = new CmdFieldRec(CmdDisplayable.Shown, "SrcNode", "", 8, 10);
        public static CmdFieldRec DstUnit = new CmdFieldRec(CmdDisplayable.Shown, "DstUnit", "", 11, 12);
        public static CmdFieldRec DstNode = new CmdFieldRec(CmdDisplayable.Shown, "DstNode", "", 13, 15);
        /// <summary>
        /// UnitId spans bits 8 to 12, covering both SrcNode (8 to 10) and DstUnit (11 to 12). This
        /// is why it appears only in layouts that list neither of those.
        /// </summary>
        public static CmdFieldRec UnitId = new CmdFieldRec(CmdDisplayable.Shown, "UnitId", "", 8, 12);
        public static CmdFieldRec SrcTag = new CmdFieldRec(CmdDisplayable.Shown, "SrcTag", "", 16, 20);
        /// <summary>
        /// Address26 spans 26 to 63, so BitSize is 63 − 26 + 1 = 38. Address27 gives 37.
        /// </summary>
        public static CmdFieldRec Address26 = new CmdFieldRec(CmdDisplayable.Hidden, "Addr", "", 26, 63);
        public static CmdFieldRec Address27 = new CmdFieldRec(CmdDisplayable.Hidden, "Addr", "", 27, 63);
        /// <summary>
        /// Each Hidden encoding field is a single bit at position 0 to 3, so its range falls inside
        /// Cmd's bits.
        /// </summary>
        public static CmdFieldRec EncCNC = new CmdFieldRec(CmdDisplayable.Hidden, "NonCoherent/Coherent", "", 0, 0);
        public static CmdFieldRec EncNormIsoc = new CmdFieldRec(CmdDisplayable.Hidden, "Normal/Isochronous", "", 1, 1);
        public static CmdFieldRec EncByteDword = new CmdFieldRec(CmdDisplayable.Hidden, "Byte/Dword", "", 2, 2);
        public static CmdFieldRec EncPassNotPass = new CmdFieldRec(CmdDisplayable.Hidden, "NotPassPosted/PassPosted", "", 3, 3);
        /// <summary>
        /// Both response encoding fields map to bit 0. They never appear together in one layout.
        /// </summary>
        public static CmdFieldRec EncRespSrcTgt = new CmdFieldRec(CmdDisplayable.Hidden, "RespondSrc/RespondTgt", "", 0, 0);
        public static CmdFieldRec EncRespNoResp = new CmdFieldRec(CmdDisplayable.Hidden, "NoResponse/Response", "", 0, 0);
        public static CmdFieldRec Prb = new CmdFieldRec(CmdDisplayable.Shown, "Prb", "", 30, 30);
        public static CmdFieldRec Count = new CmdFieldRec(CmdDisplayable.Shown, "Count", "", 22, 25);
        public static CmdFieldRec Mask_Count = new CmdFieldRec(CmdDisplayable.Shown, "Mask/Count", "", 22, 25);
        public static CmdFieldRec NXA = new CmdFieldRec(CmdDisplayable.Shown, "NXA", "", 29, 29);
        public static CmdFieldRec Error = new CmdFieldRec(CmdDisplayable.Shown, "Error", "", 21, 21);
        public static CmdFieldRec PsPw = new CmdFieldRec(CmdDisplayable.Shown, "PsPw", "", 15, 15);
        public static CmdFieldRec Brdg = new CmdFieldRec(CmdDisplayable.Shown, "Brdg", "", 14, 14);
        public static CmdFieldRec Compat = new CmdFieldRec(CmdDisplayable.Shown, "Compat", "", 21, 21);
        /// <summary>
        /// SeqId3_2 takes the same bits as SrcUnit (6 to 7), and SeqId1_0 takes bits 13 to 14
        /// within DstNode's range.
        /// </summary>
        public static CmdFieldRec SeqId3_2 = new CmdFieldRec(CmdDisplayable.Shown, "SeqId[3:2]", "", 6, 7);
        public static CmdFieldRec SeqId1_0 = new CmdFieldRec(CmdDisplayable.Shown, "SeqId[1:0]", "", 13, 14);
        public static CmdFieldRec Isoc = new CmdFieldRec(CmdDisplayable.Shown, "Isoc", "", 7, 7);
        /// <summary>
        /// Cancel at bit 26 overlaps the first bit of Address26 and the upper bit of NextState.
        /// </summary>
        public static CmdFieldRec Cancel = new CmdFieldRec(CmdDisplayable.Shown, "Cancel", "", 26, 26);
        public static CmdFieldRec WrC = new CmdFieldRec(CmdDisplayable.Shown, "WrC", "", 31, 31);
        public static CmdFieldRec TgtUnit = new CmdFieldRec(CmdDisplayable.Shown, "TgtUnit", "", 11, 12);
        public static CmdFieldRec TgtNode = new CmdFieldRec(CmdDisplayable.Shown, "TgtNode", "", 13, 15);
        public static CmdFieldRec MD = new CmdFieldRec(CmdDisplayable.Shown, "MD", "", 23, 23);
        public static CmdFieldRec RD = new CmdFieldRec(CmdDisplayable.Shown, "RD", "", 24, 24);
        /// <summary>
        /// NextState is the only two-bit field above SrcTag, covering 25 to 26, so its BitSize is
        /// 2.
        /// </summary>
        public static CmdFieldRec NextState = new CmdFieldRec(CmdDisplayable.Shown, "NextState", "", 25, 26);
        public static CmdFieldRec Shrd = new CmdFieldRec(CmdDisplayable.Shown, "Shrd", "", 31, 31);
        #endregion
        public CmdFieldRec(CmdDisplayable display, string name, string description, int startBit, int endBit)
        {
            this.DisplayType = display;
            this.Name = name;
            // Description is set to an empty string regardless of the argument passed.
            this.Description = "";
            this.StartBit = startBit;
            this.EndBit = endBit;

        }
        /// <summary>
        /// Counts both ends of the inclusive range. Cmd (0 to 5) gives 5 − 0 + 1 = 6, and any
        /// single-bit field gives 1. A range with EndBit below StartBit would give zero or less.
        /// </summary>
        public int BitSize { get { return this.EndBit - this.StartBit + 1; } }
    }
    #endregion
}
