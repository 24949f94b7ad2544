/*
 * Each instance is one serializable condition of an event trigger, evaluated against a target
 * through an ETController. The left operand is either a fixed keyword (TRUE, FALSE, DBRdy high,
 * Breakpoint Status, Operating Mode), which decides the result alone, or a value read from memory
 * or through the controller. In the value case the left value is masked, compared with the masked
 * right operand using a relational operator, and the result is stored as "T" or "F" with the left
 * value as hex text. GetExpressionStr renders the same fields as display text.
 * ReplaceGlobalObjects rebinds register operands to a given core's register array.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions; // for retrieving parts of a statement
using System.Collections.Specialized; // for obtaining and manipulating string collections
using System.Diagnostics;             // for viewing output window messages
using System.Drawing;                 // for customized paint methods
using System.IO;                      // for file input and output
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.Memory;

namespace LANLETRA.HDT.Features.EventsTrigger
{
     /// <summary>
     /// Serialized by hand through ISerializable so that every field is written by name and, on
     /// load, a missing entry falls back to a default instead of failing the whole object.
     /// </summary>
     [Serializable()]
     public class IfExpression : ISerializable
     {
          public int Node
          {
               get { return m_node; }
               set { m_node = value; }
          }
          public int Core
          {
               get { return m_core; }
               set { m_core = value; }
          }
          public string Operator
          {
               get { return m_operator; }
               set { m_operator = value; }
          }
          public ulong Mask
          {
               get { return m_mask; }
               set { m_mask = value; }
          }
          public string LeftItem
          {
               get { return m_leftItem; }
               set { m_leftItem = value; }
          }
          public string LeftRegAddr
          {
               get { return m_leftRegAddr; }
               set { m_leftRegAddr = value; }
          }
          public string RightItem
          {
               get { return m_rightItem; }
               set { m_rightItem = value; }
          }
          public string RightRegAddr
          {
               get { return m_rightRegAddr; }
               set { m_rightRegAddr = value; }
          }
          public object LeftObj
          {
               get { return m_leftObj; }
               set { m_leftObj = value; }
          }
          public object RightObj
          {
               get { return m_rightObj; }
               set { m_rightObj = value; }
          }
          public int LeftItemIdx
          {
               get { return m_leftItemIdx; }
               set { m_leftItemIdx = value; }
          }
          public int RightItemIdx
          {
               get { return m_rightItemIdx; }
               set { m_rightItemIdx = value; }
          }
          public int LeftRegAddrIdx
          {
               get { return m_leftRegAddrIdx; }
               set { m_leftRegAddrIdx = value; }
          }
          public int RightRegAddrIdx
          {
               get { return m_rightRegAddrIdx; }
               set { m_rightRegAddrIdx = value; }
          }
          public string Res
          {
               get { return m_res; }
          }
          public string Data
          {
               get { return m_data; }
          }
          /// <summary>
          /// Node and core as chosen by the user; Execute translates them through
          /// ETController.GetNodeCoreIndex before using them as list indices.
          /// </summary>
          private int m_node;
          private int m_core;
          private string m_operator;
          private ulong m_mask;   // want to mask the left side and right side for comparison
          private int m_leftItemIdx;
          private string m_leftItem;
          private int m_leftRegAddrIdx;
          private string m_leftRegAddr;
          private int m_rightItemIdx;
          private string m_rightItem;
          private int m_rightRegAddrIdx;
          private string m_rightRegAddr;
          /// <summary>
          /// Result of the last Execute: "T", "F" or empty before any run.
          /// </summary>
          private string m_res = "";
          /// <summary>
          /// Left operand of the last value comparison as hex text, cleared for keyword conditions
          /// that have no value.
          /// </summary>
          private string m_data = "";
          /// <summary>
          /// Either a single operand object, for example MemoryInputs, or an ArrayList of
          /// ArrayLists indexed as [node][core] holding one operand per core.
          /// </summary>
          private object m_leftObj = null;
          private object m_rightObj = null;
          #region Constructor
          /// <summary>
          /// A new condition is plain TRUE with no operator, a mask of all ones and -1 for node,
          /// core and every list index.
          /// </summary>
          public IfExpression()
          {
               m_node = -1;
               m_core = -1;
               m_leftItemIdx = -1;
               m_leftItem = "TRUE";
               m_leftRegAddrIdx = -1;
               m_leftRegAddr = "";
               m_operator = "";
               m_rightItemIdx = -1;
               m_rightItem = "";
               m_rightRegAddrIdx = -1;
               m_rightRegAddr = "";
               m_mask = UInt64.MaxValue;
          }
          #endregion

          #region Member Methods
          /// <summary>
          /// Builds the display text by joining the set parts with single spaces, for example left
          /// "A", operator "==", right "B" gives "A == B", followed by a node and core suffix when
          /// one applies.
          /// </summary>
          public string GetExpressionStr()
          {
               string ExpStr;
               string str1 = "";
               string str2 = "";

               ExpStr = LeftItem;
               if (m_leftRegAddr != "")
                    ExpStr += " " + LeftRegAddr;
               if (m_operator != "")
                    ExpStr += " " + Operator;
               if (m_rightItem != "")
                    ExpStr += " " + RightItem;
               if (m_rightRegAddr != "")
                    ExpStr += " " + RightRegAddr;

               // Both strings come back by reference; an empty node string means no suffix, and
               // the core part is added only when it is non-empty too.
               ETController.GetNodeCoreStr(m_node, m_core, ref str1, ref str2);
               if (str1.Length > 0)
               {
                    ExpStr += " (Node = " + str1;
                    if (str2.Length > 0)
                    {
                         ExpStr += ", Core = " + str2;
                    }
                    ExpStr += ")";
               }

               return ExpStr;
          }
          /// <summary>
          /// Sets bRes to the condition's truth and returns true when evaluation finished; returns
          /// false for a null controller or when a memory read gives no data without a DBRdy-low
          /// state. When reading an operand reports DBRdy low, it returns true at once with bRes
          /// false and leaves Res and Data as they were, so the caller must check dbRdyLow before
          /// trusting bRes.
          /// </summary>
          public bool Execute(ETController controller, ref bool bRes, ref bool dbRdyLow)
          {
               if (controller == null)
               {
                    return false;
               }
               bRes = false;
               object obj = null;
               ulong src;
               ulong dest;
               int node = m_node;
               int core = m_core;
               // node and core are local copies, so the translated indices never overwrite the
               // stored user selection.
               controller.GetNodeCoreIndex(ref node, ref core);

               // Keyword conditions are matched by exact, case-sensitive string equality and skip
               // the mask and operator entirely.
               if ("DBRdy high" == m_leftItem)
               {
                    bRes = controller.IsDBRdyHigh(node, core);
               }
               else if ("TRUE" == m_leftItem)
               {
                    bRes = true;
               }
               else if ("FALSE" == m_leftItem)
               {
                    bRes = false;
               }
               else if ("Breakpoint Status" == m_leftItem)
               {
                    bRes = controller.IsBreakpointStatusTrue(node, core, m_leftRegAddr);
               }
               else if ("Operating Mode" == m_leftItem)
               {
                    bRes = controller.IsOpModeTrue(node, core, m_leftRegAddr);
               }
               else
               {
                    dest = 0;
                    src = 0;

                    // A per-core list is indexed only when both indices are non-negative;
                    // otherwise obj stays null and the value is fetched through GetOperandValue
                    // instead.
                    if (m_leftObj is ArrayList)
                    {
                         if (0 <= node && 0 <= core)
                         {
                              obj = ((m_leftObj as ArrayList)[node] as ArrayList)[core];
                         }

                    }
                    else
                    {
                         obj = m_leftObj;
                    }
                    // A MemoryInputs operand is first aligned to the current core and then read as
                    // raw bytes, which are packed into one 64-bit value.
                    if (obj != null && obj is MemoryInputs)
                    {
                         controller.CheckMemoryInputCore(node, core, obj as MemoryInputs);
                         byte[] tmpData = controller.GetMemoryData(obj as MemoryInputs, ref dbRdyLow);
                         if (tmpData == null && !dbRdyLow)
                         {
                              return false;
                         }
                         dest = LANLETRA.HDT.Functions.HDTUtilities.ConvertByteArrayToUlong(tmpData);
                    }
                    else
                    {
                         dest = controller.GetOperandValue(node, core, m_leftItem, m_leftRegAddr, obj, true, ref dbRdyLow);
                    }

                    // A DBRdy-low state stops evaluation before the right operand is read.
                    if (dbRdyLow)
                    {
                         return true;
                    }

                    obj = null;
                    if (m_rightObj is ArrayList)
                    {
                         if (0 <= node && 0 <= core)
                         {
                              obj = ((m_rightObj as ArrayList)[node] as ArrayList)[core];
                         }
                    }
                    else
                    {
                         obj = m_rightObj;
                    }
                    if (obj != null && obj is MemoryInputs)
                    {
                         controller.CheckMemoryInputCore(node, core, obj as MemoryInputs);
                         byte[] tmpData = controller.GetMemoryData(obj as MemoryInputs, ref dbRdyLow);
                         if (tmpData == null && !dbRdyLow)
                         {
                              return false;
                         }
                         src = LANLETRA.HDT.Functions.HDTUtilities.ConvertByteArrayToUlong(tmpData);
                    }
                    else
                    {
                         // The right operand is fetched with false where the left used true,
                         // telling GetOperandValue which side it is reading.
                         src = controller.GetOperandValue(node, core, m_rightItem, m_rightRegAddr, obj, false, ref dbRdyLow);
                    }
                    if (dbRdyLow)
                    {
                         return true;
                    }

                    // Both sides are masked before comparing, so for mask 0xFF, left 0x1234 and
                    // right 0x34 the "==" test holds.
                    dest &= m_mask;
                    src &= m_mask;
                    // With a zero mask no operator is tried and bRes stays false; an unknown
                    // operator string also gives false.
                    if (0 < m_mask)
                    {
                         if ("==" == m_operator)
                         {
                              if (dest == src) bRes = true;
                         }
                         else if ("!=" == m_operator)
                         {
                              if (dest != src) bRes = true;
                         }
                         else if ("<=" == m_operator)
                         {
                              if (dest <= src) bRes = true;
                         }
                         else if (">=" == m_operator)
                         {
                              if (dest >= src) bRes = true;
                         }
                         else if ("<" == m_operator)
                         {
                              if (dest < src) bRes = true;
                         }
                         else if (">" == m_operator)
                         {
                              if (dest > src) bRes = true;
                         }
                         else
                         {
                              bRes = false;
                         }
                    }
                    // Formats the masked left value as at least eight uppercase hex digits, for
                    // example 0x1F becomes "0000001F".
                    m_data = string.Format("{0:X" + 8 + "}", dest);
               }

               // Operating Mode and DBRdy high keep whatever Data held before, while these three
               // keywords clear it.
               if ("TRUE" == m_leftItem || "FALSE" == m_leftItem || "Breakpoint Status" == m_leftItem)
               {
                    m_data = "";
               }
               m_res = bRes ? "T" : "F";

               return true;
          }
          /// <summary>
          /// Shallow copy: value fields are duplicated, but the copy shares the same operand
          /// objects and lists.
          /// </summary>
          public IfExpression Copy()
          {
               return (IfExpression)MemberwiseClone();
          }
          /// <summary>
          /// The six comparison operators Execute understands, in display order; the strings must
          /// match the literals tested there exactly.
          /// </summary>
          public StringCollection GetIfOperatorList()
          {
               StringCollection allResults = new StringCollection();
               allResults.Add("==");
               allResults.Add("!=");
               allResults.Add("<");
               allResults.Add(">");
               allResults.Add("<=");
               allResults.Add(">=");
               return allResults;
          }
          /// <summary>
          /// Swaps a single Register operand for the register with the same ID in the given core's
          /// register array; per-core lists and other operand types are left alone, as is
          /// everything when no core is found.
          /// </summary>
          public void ReplaceGlobalObjects(ETController controller)
          {
               LANLETRA.HDT.Functions.PCB.Core core = controller.GetCore(m_node, m_core);
               if (m_leftObj is LANLETRA.HDT.Functions.Registers.Register && core != null)
               {
                    m_leftObj = core.RegisterArray.RegByID((m_leftObj as LANLETRA.HDT.Functions.Registers.Register).ID);
               }
               if (m_rightObj is LANLETRA.HDT.Functions.Registers.Register && core != null)
               {
                    m_rightObj = core.RegisterArray.RegByID((m_rightObj as LANLETRA.HDT.Functions.Registers.Register).ID);
               }
          }
          #endregion
          #region ISerializable Members
          /// <summary>
          /// Each field is read in its own try block because GetValue throws when the name is
          /// absent, so older or partial data still loads with per-field defaults.
          /// </summary>
          public IfExpression(SerializationInfo info, StreamingContext context)
          {
               try { m_node = (int)info.GetValue("m_node", typeof(int)); }
               catch { m_node = 0; }

               try { m_core = (int)info.GetValue("m_core", typeof(int)); }
               catch { m_core = 0; }

               try { m_operator = (string)info.GetValue("m_operator", typeof(string)); }
               catch { m_operator = ""; }

               try { m_mask = (ulong)info.GetValue("m_mask", typeof(ulong)); }
               catch { m_mask = UInt64.MaxValue; }
               #region Left item
               try { m_leftItemIdx = (int)info.GetValue("m_leftItemIdx", typeof(int)); }
               catch { m_leftItemIdx = 8; }

               try { m_leftItem = (string)info.GetValue("m_leftItem", typeof(string)); }
               catch { m_leftItem = "TRUE"; }

               try { m_leftRegAddrIdx = (int)info.GetValue("m_leftRegAddrIdx", typeof(int)); }
               catch { m_leftRegAddrIdx = -1; }

               try { m_leftRegAddr = (string)info.GetValue("m_leftRegAddr", typeof(string)); }
               catch { m_leftRegAddr = ""; }
               #endregion

               #region Right item
               try { m_rightItemIdx = (int)info.GetValue("m_rightItemIdx", typeof(int)); }
               catch { m_rightItemIdx = -1; }

               try { m_rightItem = (string)info.GetValue("m_rightItem", typeof(string)); }
               catch { m_rightItem = ""; }

               try { m_rightRegAddrIdx = (int)info.GetValue("m_rightRegAddrIdx", typeof(int)); }
               catch { m_rightRegAddrIdx = -1; }

               try { m_rightRegAddr = (string)info.GetValue("m_rightRegAddr", typeof(string)); }
               catch { m_rightRegAddr = ""; }
               #endregion

               try { m_res = (string)info.GetValue("m_res", typeof(string)); }
               catch { m_res = ""; }

               try { m_data = (string)info.GetValue("m_data", typeof(string)); }
               catch { m_data = ""; }

               try { m_leftObj = info.GetValue("m_leftObj", typeof(object)); }
               catch { m_leftObj = null; }

               try { m_rightObj = info.GetValue("m_rightObj", typeof(object)); }
               catch { m_rightObj = null; }
          }

          /// <summary>
          /// Writes every field under its own member name, which must stay in step with the names
          /// read back by the deserializing constructor; the two operand objects are stored as they
          /// are.
          /// </summary>
          public void GetObjectData(SerializationInfo info, StreamingContext context)
          {
               info.AddValue("m_node", m_node);
               info.AddValue("m_core", m_core);

               info.AddValue("m_operator", m_operator);
               info.AddValue("m_mask", m_mask);

               #region Left item
               info.AddValue("m_leftItemIdx", m_leftItemIdx);
               info.AddValue("m_leftItem", m_leftItem);
               info.AddValue("m_leftRegAddrIdx", m_leftRegAddrIdx);
               info.AddValue("m_leftRegAddr", m_leftRegAddr);
               #endregion

               #region Right item
               info.AddValue("m_rightItemIdx", m_rightItemIdx);
               info.AddValue("m_rightItem", m_rightItem);
               info.AddValue("m_rightRegAddrIdx", m_rightRegAddrIdx);
               info.AddValue("m_rightRegAddr", m_rightRegAddr);
               #endregion

               info.AddValue("m_res", m_res);
               info.AddValue("m_data", m_data);
               info.AddValue("m_leftObj", m_leftObj);
               info.AddValue("m_rightObj", m_rightObj);
          }
          #endregion
     }
}
