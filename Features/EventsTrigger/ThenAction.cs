/*
 * Each instance is one serializable action of an event trigger, run through an ETController when
 * its condition fires. Execute picks its behaviour by matching the action name exactly: counters
 * and state jumps, global debug-mode changes, single stepping, register, I/O and memory writes,
 * report files, script runs, trace control and instruction patching. It reports success through
 * its return value and the next state through a ref parameter, and signals DBRdy-low conditions by
 * returning early. For script actions, serialization embeds the contents of the script file named
 * in ActionRegAddr, and deserialization keeps those bytes in PerlFileData.
 */
using System;
using System.Collections;
using System.Windows.Forms;           // for MessageBox
using System.Text.RegularExpressions; // for retrieving parts of a statement
using System.Collections.Specialized; // for obtaining and manipulating string collections
using System.Diagnostics;             // for viewing output window messages
using System.Drawing;                 // for customized paint methods
using System.IO;                      // for file input and output
using System.Globalization;           // for number styles such as hex
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Features.SaveTextReportsFeature;
using LANLETRA.HDT.Features.PCIDeviceSearch;

namespace LANLETRA.HDT.Features.EventsTrigger
{
     /// <summary>
     /// Uses hand-written ISerializable so that a script file's contents can travel with the action
     /// and missing entries fall back to defaults on load.
     /// </summary>
     [Serializable()]
     public class ThenAction : ISerializable
     {
          public int Node { get => m_node; set => m_node = value; }
          public int Core { get => m_core; set => m_core = value; }
          public string Action { get => m_action; set => m_action = value; }
          public string ActionRegAddr { get => m_actionRegAddr; set => m_actionRegAddr = value; }
          public string DataItem { get => m_dataItem; set => m_dataItem = value; }
          public string DataRegAddr { get => m_dataRegAddr; set => m_dataRegAddr = value; }
          public int ActionIdx { get => m_actionIdx; set => m_actionIdx = value; }
          public int DataItemIdx { get => m_dataItemIdx; set => m_dataItemIdx = value; }
          public int ActionRegAddrIdx { get => m_actionRegAddrIdx; set => m_actionRegAddrIdx = value; }
          public int DataRegAddrIdx { get => m_dataRegAddrIdx; set => m_dataRegAddrIdx = value; }
          public object ActionObj { get => m_actionObj; set => m_actionObj = value; }
          public object DataObj { get => m_dataObj; set => m_dataObj = value; }
          public ulong Mask { get => m_mask; set => m_mask = value; }
          /// <summary>
          /// Set only by deserialization of a script action, marking that PerlFileData holds the
          /// embedded script bytes.
          /// </summary>
          public bool TempFileUsed { get => m_tempFileUsed; }
          public byte[] PerlFileData { get => m_perlFileData; }
          private int m_node;
          private int m_core;
          private int m_actionIdx;
          private string m_action;
          private int m_actionRegAddrIdx;
          private string m_actionRegAddr;
          private int m_dataItemIdx;
          private string m_dataItem;
          private int m_dataRegAddrIdx;
          private string m_dataRegAddr;
          private byte[] m_perlFileData;
          /// <summary>
          /// All ones means a full-width write; any other mask makes register and I/O writes read
          /// the target first and merge.
          /// </summary>
          private ulong m_mask = UInt64.MaxValue;
          private object m_actionObj = null;
          private object m_dataObj = null;
          private bool m_tempFileUsed = false;
          #region Constructor
          /// <summary>
          /// A new action does nothing and has no node, core, address, data or list selections.
          /// </summary>
          public ThenAction()
          {
               m_node = -1;
               m_core = -1;

               m_actionIdx = -1;
               m_action = "Do Nothing";
               m_actionRegAddrIdx = -1;
               m_actionRegAddr = "";

               m_dataItemIdx = -1;
               m_dataItem = "";
               m_dataRegAddrIdx = -1;
               m_dataRegAddr = "";
          }
          #endregion

          #region Member Methods
          /// <summary>
          /// Joins the action name, its address, its data item and the data address with single
          /// spaces, adding "(Node = n, Core = c)" when a node string is returned.
          /// </summary>
          public string GetActionStr()
          {
               string ActionStr;
               string str1 = "";
               string str2 = "";

               ActionStr = Action;
               if (m_actionRegAddr != "")
                    ActionStr += " " + ActionRegAddr;
               if (m_dataItem != "")
                    ActionStr += " " + DataItem;
               if (m_dataRegAddr != "")
                    ActionStr += " " + DataRegAddr;
               ETController.GetNodeCoreStr(m_node, m_core, ref str1, ref str2);
               if (str1.Length > 0)
               {
                    ActionStr += " (Node = " + str1 + ", Core = " + str2 + ")";
               }
               return ActionStr;
          }

          #region Main Execute() Method
          /// <summary>
          /// Returns false on failure and true otherwise, and sets nNextState to the state to move
          /// to, or -1 when no jump applies. On entry nNextState carries the state the caller would
          /// move to next, which the exit and step actions pass through on success. A DBRdy-low
          /// early return leaves nNextState untouched.
          /// </summary>
          public bool Execute(ETController Controller, ref int nNextState)
          {
               if (Controller == null)
               {
                    return false;
               }
               // Unless an action sets it, the state stays -1 and bRes stays true, so "Do Nothing"
               // and any unknown name succeed without a jump.
               int nRetState = -1;
               bool bRes = true;
               bool dbRdyLow = false;

               Controller.GetRegisterArray(m_node, m_core);
               int node = m_node;
               int core = m_core;
               Controller.GetNodeCoreIndex(ref node, ref core);

               // Counter numbers in ActionRegAddr are decimal and one-based, so "3" addresses
               // counter index 2; an empty address fails the action.
               if ("Increment Counter" == m_action)
               {
                    if (0 < m_actionRegAddr.Length)
                    {
                         Controller.IncrementCounter(Convert.ToInt32(m_actionRegAddr, 10) - 1);
                    }
                    else
                    {
                         bRes = false;
                    }
               }
               else if ("Decrement Counter" == m_action)
               {
                    if (0 < m_actionRegAddr.Length)
                    {
                         Controller.DecrementCounter(Convert.ToInt32(m_actionRegAddr, 10) - 1);
                    }
                    else
                    {
                         bRes = false;
                    }
               }
               else if ("Reset Counter" == m_action)
               {
                    if (0 < m_actionRegAddr.Length)
                    {
                         Controller.ResetCounter(Convert.ToInt32(m_actionRegAddr, 10) - 1);
                    }
                    else
                    {
                         bRes = false;
                    }
               }
               else if ("Go to State" == m_action)
               {
                    if (0 < m_actionRegAddr.Length)
                    {
                         // The target state number is decimal; a non-numeric string makes Convert
                         // throw.
                         nRetState = Convert.ToInt32(m_actionRegAddr, 10);
                    }
                    else
                    {
                         bRes = false;
                    }
               }
               else if ("Enter HDT for All" == m_action)
               {
                    bRes = JTagOperation.EnterHDTDebugModeAll();
               }
               else if ("Exit RIP for All" == m_action)
               {
                    bRes = Controller.ExitRipAll(m_actionRegAddr);
                    // Only on success is the caller's next state kept; on failure -1 is returned
                    // with false.
                    if (bRes) nRetState = nNextState;
               }
               else if ("Exit Resume for All" == m_action)
               {
                    bRes = Controller.ExitResumeAll(m_actionRegAddr);
                    if (bRes) nRetState = nNextState;
               }
               else if ("Exit HDT for All" == m_action)
               {
                    bRes = Controller.ExitHDTAll(m_actionRegAddr);
                    if (bRes) nRetState = nNextState;
               }
               else if ("Single Step" == m_action)
               {
                    // Stepping is given the stored node and core, not the translated indices.
                    bRes = Controller.SingleStep(m_node, m_core);
                    if (bRes) nRetState = nNextState;
               }
               else if ("Write to GPR" == m_action || "Write to MSR" == m_action || "Write to SRB" == m_action)
               {
                    // Per-core lists need valid indices, so negative ones fail the action at once
                    // with no next state.
                    if (m_dataObj is ArrayList || m_actionObj is ArrayList)
                    {
                         if (node < 0 || core < 0) {
                              nNextState = nRetState;
                              return false;
                         }
                    }

                    object tgtObj;
                    if (m_dataObj is ArrayList)
                    {
                         tgtObj = ((m_dataObj as ArrayList)[node] as ArrayList)[core];
                    }
                    else
                    {
                         tgtObj = m_dataObj;
                    }
                    LANLETRA.HDT.Functions.Registers.Register Obj;
                    if (m_actionObj is ArrayList)
                         Obj = ((m_actionObj as ArrayList)[node] as ArrayList)[core] as LANLETRA.HDT.Functions.Registers.Register;
                    else
                         Obj = m_actionObj as LANLETRA.HDT.Functions.Registers.Register;
                    // The value to write is fetched with the stored node and core, and with false
                    // for the operand side.
                    ulong data = Controller.GetOperandValue(m_node, m_core, m_dataItem, m_dataRegAddr, tgtObj, false, ref dbRdyLow);
                    ulong TargtData = data;
                    // A partial mask reads the register's current value and lets SetBitsValue
                    // combine it with the new data under the mask; with all ones the data replaces
                    // the value without a read.
                    if (m_mask != UInt64.MaxValue)
                    {
                         Obj.ReadTarget();
                         TargtData = Obj.Value;
                         LANLETRA.HDT.Functions.HDTUtilities.SetBitsValue(ref TargtData, data, m_mask);
                    }
                    // The value is stored on the register object before the DBRdy check, so an
                    // early return leaves it set but not written to the target.
                    Obj.Value = TargtData;

                    if (dbRdyLow)
                    {
                         return true;
                    }
                    // A failed write whose warning code is DBRDY_LOW is reported as a DBRdy-low
                    // return of true rather than as a failure.
                    bRes = Obj.WriteTarget();
                    if (false == bRes && LANLETRA.HDT.Functions.REG_WARNING_CODE.DBRDY_LOW == Obj.WarningCode)
                    {
                         dbRdyLow = true;
                         return true;
                    }
               }
               else if ("Write to I/O (Byte)" == m_action || "Write to I/O (Word)" == m_action || "Write to I/O (DWord)" == m_action)
               {
                    // Unlike register and memory writes, the data object is passed as is, without
                    // per-core list selection.
                    ulong data = Controller.GetOperandValue(m_node, m_core, m_dataItem, m_dataRegAddr, m_dataObj, false, ref dbRdyLow);
                    if (dbRdyLow)
                    {
                         return true;
                    }
                    ulong srcData = data;
                    int range;
                    uint mask;
                    // Width and full-width mask follow from the action name: byte 8 and 0xFF, word
                    // 16 and 0xFFFF, otherwise 32 and 0xFFFFFFFF.
                    if ("Write to I/O (Byte)" == m_action)
                    {
                         range = 8;
                         mask = 0xFF;
                    }
                    else if ("Write to I/O (Word)" == m_action)
                    {
                         range = 16;
                         mask = 0xFFFF;
                    }
                    else
                    {
                         range = 32;
                         mask = 0xFFFFFFFF;
                    }
                    // Only the low bits of Mask count; for a word write with Mask 0x00FF, maskr is
                    // 0x00FF, below 0xFFFF, so the port is read and merged first.
                    uint maskr = (uint)m_mask & mask;
                    if (maskr < mask)
                    {
                         // The port address in ActionRegAddr is parsed as hex.
                         srcData = Controller.ReadIO(Convert.ToUInt64(m_actionRegAddr, 16), range);
                         LANLETRA.HDT.Functions.HDTUtilities.SetBitsValue(ref srcData, data, maskr);
                    }
                    // The write result is not checked, so this branch succeeds whenever parsing
                    // and reading do not throw.
                    Controller.WriteIO(Convert.ToUInt64(m_actionRegAddr, 16), range, srcData);
               }
               else if ("Write to Memory" == m_action)
               {
                    // Same index check as the register write: per-core lists with negative indices
                    // fail the action with no next state.
                    if (m_dataObj is ArrayList || m_actionObj is ArrayList)
                    {
                         if (node < 0 || core < 0)
                         {
                              nNextState = nRetState;
                              return false;
                         }
                    }

                    object tgtObj;
                    if (m_dataObj is ArrayList)
                    {
                         tgtObj = ((m_dataObj as ArrayList)[node] as ArrayList)[core];
                    }
                    else
                    {
                         tgtObj = m_dataObj;
                    }
                    object srcObj;
                    if (m_actionObj is ArrayList)
                    {
                         srcObj = ((m_actionObj as ArrayList)[node] as ArrayList)[core];
                    }
                    else
                    {
                         srcObj = m_actionObj;
                    }

                    byte[] data = null;
                    ulong srcData;
                    // The value comes either from a memory read, aligned to the current core
                    // first, or from GetOperandValue; both stop early on DBRdy low.
                    if (tgtObj is MemoryInputs)
                    {
                         Controller.CheckMemoryInputCore(node, core, tgtObj as MemoryInputs);
                         data = Controller.GetMemoryData(tgtObj as MemoryInputs, ref dbRdyLow);
                         if (dbRdyLow)
                         {
                              return true;
                         }
                         srcData = LANLETRA.HDT.Functions.HDTUtilities.ConvertByteArrayToUlong(data);
                    }
                    else
                    {
                         srcData = Controller.GetOperandValue(m_node, m_core, m_dataItem, m_dataRegAddr, tgtObj, false, ref dbRdyLow);
                         if (dbRdyLow)
                         {
                              return true;
                         }
                    }

                    // Trims the value before it is turned back into bytes, for example Mask 0xFFFF
                    // keeps 0x12345678 as 0x5678.
                    srcData &= m_mask;   // mask to the proper size
                    data = LANLETRA.HDT.Functions.HDTUtilities.ConvertUlongToByteArray(srcData);

                    // Only a MemoryInputs action object is written; the object is aligned to the
                    // core and refreshed before a MemoryAccess wraps it.
                    if (bRes)
                    {
                         if (srcObj is MemoryInputs && data != null)
                         {
                              MemoryInputs mi = srcObj as MemoryInputs;
                              Controller.CheckMemoryInputCore(node, core, mi);
                              mi.Refresh();
                              MemoryAccess ma = new MemoryAccess(mi);
                              // An address conversion error is reported like DBRdy low, with a
                              // return of true; other warning codes are not examined here.
                              MEM_WARNING_CODE mwc = ma.WriteTarget(data);
                              if (mwc == MEM_WARNING_CODE.ADDR_CONVERSION_ERROR)
                              {
                                   dbRdyLow = true;
                                   return true;
                              }
                         }
                    }
               }
               else if ("Write to File" == m_action)
               {
                    // The report flag is copied from the controller and then cleared, so later
                    // writes see false until the controller sets it again; negative indices skip
                    // the write and still succeed.
                    if (m_actionObj is SaveTextReportsController)
                    {
                         if (node >= 0 && core >= 0)
                         {
                              (m_actionObj as SaveTextReportsController).GPRCompactHeader = Controller.GPRInitialStart;
                              bRes = (m_actionObj as SaveTextReportsController).WriteTextFile(true, node, core, true);
                              Controller.GPRInitialStart = false;
                         }
                    }
                    else
                    {
                         bRes = false;
                    }
               }
               else if ("Run Perl File" == m_action)
               {
                    // ActionRegAddr holds the script path; the run's outcome does not change bRes.
                    Controller.RunScriptFile(m_actionRegAddr);
               }
               else if ("Run Debug Registers Setup" == m_action || "Run BTHB Control Setup" == m_action || "Run Breakpoint Setup" == m_action || "Run HT Trace Registers Setup" == m_action || "Run HT Trace Control Setup" == m_action)
               {
                    // Trace control setup runs no script here; the three other setups run the
                    // script for this node and core, and trace register setup then also starts
                    // tracing on the node.
                    if ("Run HT Trace Control Setup" != m_action)
                    {
                         Controller.RunScriptFile(m_node, m_core, m_actionRegAddr);
                    }
                    if ("Run HT Trace Registers Setup" == m_action)
                    {
                         HTTRegisterController htc = new HTTRegisterController();
                         htc.StartNow(m_node, false);
                         htc.Dispose();
                    }
               }
               else if ("Stop HT Trace" == m_action)
               {
                    HTTRegisterController htc = new HTTRegisterController();
                    htc.StopNow(m_node, false);
                    htc.Dispose();
               }
               else if ("Skip Current Instruction" == m_action)
               {
                    // Both instruction actions work on the core selected by the stored node and
                    // core and do not change bRes.
                    MemDisasmObj mdo = new MemDisasmObj();
                    mdo.SkipCurrentInstruction(Controller.GetCore(m_node, m_core));
               }
               else if ("Replace Current Instruction with NOPs" == m_action)
               {
                    MemDisasmObj mdo = new MemDisasmObj();
                    mdo.ReplaceCurrentInstrWithNOPs(Controller.GetCore(m_node, m_core));
               }
               else if ("Pulse Trigger Out" == m_action)
               {
                    JTagLib.Current.PulseTriggerOut();
               }
               // Reached by every branch that does not return early, so -1 is passed back unless a
               // jump or pass-through was set.
               nNextState = nRetState;
               return bRes;
          }
          #endregion
          /// <summary>
          /// Shallow copy that shares the operand objects and the script byte array with the
          /// original.
          /// </summary>
          public ThenAction Copy()
          {
               return (ThenAction)MemberwiseClone();
          }
          /// <summary>
          /// Rebinds a single Register action or data object to the register with the same ID in
          /// the given core's register array; lists, other types and a missing core leave the
          /// objects unchanged.
          /// </summary>
          public void ReplaceGlobalObjects(ETController controller)
          {
               LANLETRA.HDT.Functions.PCB.Core core = controller.GetCore(m_node, m_core);
               if (m_actionObj is LANLETRA.HDT.Functions.Registers.Register && core != null)
               {
                    m_actionObj = core.RegisterArray.RegByID((m_actionObj as LANLETRA.HDT.Functions.Registers.Register).ID);
               }
               if (m_dataObj is LANLETRA.HDT.Functions.Registers.Register && core != null)
               {
                    m_dataObj = core.RegisterArray.RegByID((m_dataObj as LANLETRA.HDT.Functions.Registers.Register).ID);
               }
          }
          #endregion
          #region ISerializable Members
          /// <summary>
          /// Each entry is read in its own try block so a missing name, which makes GetValue throw,
          /// yields the default shown in its catch.
          /// </summary>
          public ThenAction(SerializationInfo info, StreamingContext context)
          {
               try { m_node = (int)info.GetValue("m_node", typeof(int)); }
               catch { m_node = 0; }

               try { m_core = (int)info.GetValue("m_core", typeof(int)); }
               catch { m_core = 0; }

               try { m_actionIdx = (int)info.GetValue("m_actionIdx", typeof(int)); }
               catch { m_actionIdx = 1; }

               try { m_action = (string)info.GetValue("m_action", typeof(string)); }
               catch { m_action = "Do Nothing"; }

               try { m_actionRegAddrIdx = (int)info.GetValue("m_actionRegAddrIdx", typeof(int)); }
               catch { m_actionRegAddrIdx = -1; }

               try { m_actionRegAddr = (string)info.GetValue("m_actionRegAddr", typeof(string)); }
               catch { m_actionRegAddr = ""; }

               try { m_dataItemIdx = (int)info.GetValue("m_dataItemIdx", typeof(int)); }
               catch { m_dataItemIdx = -1; }

               try { m_dataItem = (string)info.GetValue("m_dataItem", typeof(string)); }
               catch { m_dataItem = ""; }

               try { m_dataRegAddrIdx = (int)info.GetValue("m_dataRegAddrIdx", typeof(int)); }
               catch { m_dataRegAddrIdx = -1; }

               try { m_dataRegAddr = (string)info.GetValue("m_dataRegAddr", typeof(string)); }
               catch { m_dataRegAddr = ""; }

               try { m_actionObj = info.GetValue("m_actionObj", typeof(object)); }
               catch { m_actionObj = null; }

               try { m_dataObj = info.GetValue("m_dataObj", typeof(object)); }
               catch { m_dataObj = null; }

               try { m_mask = (ulong)info.GetValue("m_mask", typeof(ulong)); }
               catch { m_mask = UInt64.MaxValue; }

               // Embedded script bytes are loaded only for the script actions; if the entry is
               // absent the array is empty, but TempFileUsed is still set.
               if ("Run Perl File" == m_action || "Run Breakpoint Setup" == m_action ||
                   "Run BTHB Control Setup" == m_action || "Run Debug Registers Setup" == m_action ||
                   "Run HT Trace Registers Setup" == m_action || "Run HT Trace Control Setup" == m_action)
               {
                    try
                    {
                         m_perlFileData = (byte[])info.GetValue("Then action file data", typeof(byte[]));
                    }
                    catch
                    {
                         m_perlFileData = new byte[0];
                    }
                    m_tempFileUsed = true;
               }
          }

          /// <summary>
          /// For the script actions the file named in ActionRegAddr is read whole and stored with
          /// the other fields, so it must exist and be readable when serializing or FileStream
          /// throws and serialization fails.
          /// </summary>
          public void GetObjectData(SerializationInfo info, StreamingContext context)
          {
               info.AddValue("m_node", m_node);
               info.AddValue("m_core", m_core);

               info.AddValue("m_actionIdx", m_actionIdx);
               info.AddValue("m_action", m_action);
               info.AddValue("m_actionRegAddrIdx", m_actionRegAddrIdx);
               info.AddValue("m_actionRegAddr", m_actionRegAddr);

               info.AddValue("m_dataItemIdx", m_dataItemIdx);
               info.AddValue("m_dataItem", m_dataItem);
               info.AddValue("m_dataRegAddrIdx", m_dataRegAddrIdx);
               info.AddValue("m_dataRegAddr", m_dataRegAddr);

               info.AddValue("m_actionObj", m_actionObj);
               info.AddValue("m_dataObj", m_dataObj);
               info.AddValue("m_mask", m_mask);
               if ("Run Perl File" == m_action || "Run Breakpoint Setup" == m_action ||
                   "Run BTHB Control Setup" == m_action || "Run Debug Registers Setup" == m_action ||
                   "Run HT Trace Registers Setup" == m_action || "Run HT Trace Control Setup" == m_action)
               {
                    // The byte array is sized from the stream length and filled by one Read call
                    // before the stream is closed.
                    FileStream fs = new FileStream(m_actionRegAddr, FileMode.Open, FileAccess.Read);
                    byte[] data = new byte[fs.Length];
                    fs.Read(data, 0, data.Length);
                    fs.Close();
                    info.AddValue("Then action file data", data);
               }
          }
          #endregion

     }
}
