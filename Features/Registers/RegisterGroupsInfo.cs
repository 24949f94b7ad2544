/*
 * Describes one named group of register boxes for display and persistence: its node/core/slot
 * view, list or table layout, column and row headers, sort flag and weight. Custom serialization
 * writes and reads the same seven keys, and Equals judges two groups by the shape of their views
 * and the Name of each slot.
 */
using System;
using System.Runtime.Serialization;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Features.Registers
{
    /// <summary>
    /// Selects whether a group is drawn as a table or as a list.
    /// </summary>
    [Serializable]
    public enum REG_VIEW_TYPE { VIEW_TABLE, VIEW_LIST };

	/// <summary>
	///	Encapsulate information about register groups
	/// </summary>
    [Serializable]
    public class RegisterGroupsInfo : ISerializable
    {
        // the actual view of the registers
        public HDTGridTextBoxObject[][][] view;
        public string name;
        public REG_VIEW_TYPE type;
        public string[] colHeaders;
        public string[] rowHeaders;
        /// <summary>
        /// Defaults: not sortable, and a weight of -1 until one is set.
        /// </summary>
        public bool sortable = false;
        public int Weight = -1;

        public RegisterGroupsInfo() { }

        /// <summary>
        /// Deserialization resets the defaults, then reads all seven keys; a missing key makes
        /// GetValue throw.
        /// </summary>
        public RegisterGroupsInfo(SerializationInfo info, StreamingContext context)
        {
            sortable = false;
            Weight = -1;
            view = (HDTGridTextBoxObject[][][])info.GetValue("view", typeof(HDTGridTextBoxObject[][][]));
            sortable = (bool)info.GetValue("sortable", typeof(bool));
            name = (string)info.GetValue("name", typeof(string));
            type = (REG_VIEW_TYPE)info.GetValue("type", typeof(REG_VIEW_TYPE));
            colHeaders = (string[])info.GetValue("colHeaders", typeof(string[]));
            rowHeaders = (string[])info.GetValue("rowHeaders", typeof(string[]));
            Weight = (int)info.GetValue("Weight", typeof(int));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("view", view);
            info.AddValue("sortable", sortable);
            info.AddValue("name", name);
            info.AddValue("type", type);
            info.AddValue("colHeaders", colHeaders);
            info.AddValue("rowHeaders", rowHeaders);
            info.AddValue("Weight", Weight);
        }

        /// <summary>
        /// Only the view's shape and each slot's Name take part; name, type, headers, sortable and
        /// Weight do not.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool equal = obj is RegisterGroupsInfo;

            // When obj is not a RegisterGroupsInfo, the result is false, because equal starts
            // out false.
            if (obj is RegisterGroupsInfo)
            {
                RegisterGroupsInfo data = (obj as RegisterGroupsInfo);
                // If either view is null or their node counts differ, the result is whether both
                // references are the same, so two null views are equal and the loop below does not
                // run.
                if (view == null || data.view == null || view.Length != data.view.Length)
                    equal = (view == data.view);
                for (int node = 0; view != null && node < view.Length && (equal != false); ++node)
                {
                    if (view[node].Length != data.view[node].Length)
                        equal = false;
                    for (int core = 0; core < view[node].Length && (equal != false); ++core)
                    {
                        HDTGridTextBoxObject[] temp = view[node][core];
                        // A view with a different number of nodes or cores is reported unequal
                        // before its slices are compared.
                        if (temp.Length == data.view[node][core].Length)
                        {
                            for (int recIdx = 0; recIdx < temp.Length; ++recIdx)
                            {
                                // Any exception here, such as from a null slot or a null Name on
                                // this side, is caught and leaves the result unchanged.
                                try
                                {
                                    if (!(temp[recIdx].Name.Equals(data.view[node][core][recIdx].Name)))
                                        equal = false;
                                }
                                catch { }
                            }
                        }
                        else
                            equal = false;
                    }
                }
            }
            return equal;
        }
        public override int GetHashCode()
        {
            // The hash code is the default object hash and does not depend on the fields Equals
            // compares.
            return base.GetHashCode();
        }
    }
}
