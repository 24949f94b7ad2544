/*
 * Declares two serializable enums, one listing action kinds and one listing register operations,
 * plus a delegate signature that takes current and total action counts as plain ints.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

namespace LANLETRA.HDT.Features.CustomActionFeature
{
    [Serializable]
    public enum Action
    {
        ENTER_HDT,
        EXIT_HDT,
        EXIT_RES,
        EXIT_RIP,
        SINGLE_STEP,
        REGISTERACTION,
    };

    public delegate void ActionChangeEventHandler(int CurrentAction, int TotalAction);

    [Serializable]
    public enum RegisterAction
    {
        READ,
        WRITE,
        SET_BITS,
        CLEAR_BITS
    };
}
