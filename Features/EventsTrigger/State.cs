/*
 * Models one state of a trigger program as an ordered list of clauses, where each clause combines
 * its if expressions with a single logic operator and runs its then actions when the combination
 * holds. State.Execute walks the clauses, giving each one the incoming next-state number, and
 * stops at the first clause whose conditions are true. Clause.Execute runs its actions in a fixed
 * order: plain actions first, then pulse and all-core enter/exit actions, then the first Go to
 * State, then the first Stop. Both classes write their own serialization data, and Clause falls
 * back to defaults for any missing entry.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.Features.EventsTrigger
{
    /// <summary>
    /// We will attempt to create a State class to encapsulate a complete state
    /// Each state will be an array of clauses with each clause containing some
    /// if conditions and some then actions which will be executed only when
    /// a condition is met.
    /// </summary>
    [Serializable()]
    public class State : ISerializable
    {
        /// <summary>
        /// The order of this list is the evaluation order in Execute and the row order that
        /// StartRow and EndRow rely on.
        /// </summary>
        ArrayList m_clauseList = new ArrayList();	// a list of Clause objects
        /// <summary>
        /// Scans the clauses and returns true at the first one whose flag is set; an empty state
        /// gives false.
        /// </summary>
        public bool PulseTriggerOutUsed
        {
            get
            {
                for (int i = 0; i < m_clauseList.Count; i++)
                {
                    if (((Clause)m_clauseList[i]).PulseTriggerOutUsed)
                        return true;
                }
                return false;
            }
        }

        public int ClauseCount
        {
            get
            {
                return m_clauseList.Count;
            }
        }

        public int StartRow
        {
            get
            {
                // Requires at least one clause, because index 0 is read directly. The value is one
                // less than the first clause's row, e.g. a clause starting at row 5 gives 4.
                Clause clause = (Clause)m_clauseList[0];
                return clause.StartRow - 1;
            }
        }

        public int EndRow
        {
            get
            {
                // Takes the last clause's EndRow and falls back to 0 when GetClause yields null.
                int endRow = 0;
                Clause clause = null;

                clause = GetClause(ClauseCount - 1);
                if (clause != null)
                    endRow = clause.EndRow;
                return endRow;
            }
        }

        /// <summary>
        /// Returns the live list, so clauses added through it skip AddClause and keep whatever
        /// StateObject they already had.
        /// </summary>
        public ArrayList ClauseList
        {
            get
            {
                return m_clauseList;
            }
        }

        /// <summary>
        /// Builds a state with no clauses; Copy uses this form before adding copied clauses.
        /// </summary>
        public State()
        {
            // Empty constructor
        }

        /// <summary>
        /// With true, adds one clause that already holds a default if expression and then action.
        /// </summary>
        public State(bool bWithDefaultClause)
        {
            if (bWithDefaultClause)
            {
                AddClause(true);
            }
        }

        /// <summary>
        /// A null clause is ignored by AddClause, leaving the state empty.
        /// </summary>
        public State(Clause objClause)
        {
            AddClause(objClause);
        }

        public int GetIndexOf(Clause objClause)
        {
            // Returns -1 when the clause is not in the list.
            return m_clauseList.IndexOf(objClause, 0, m_clauseList.Count);
        }

        public Clause GetClause(int nIdx)
        {
            // Only indices at or past the end give null, so callers must pass an index of zero or
            // more.
            if (nIdx >= ClauseCount)
                return null;
            return (Clause)m_clauseList[nIdx];
        }

        public Clause AddClause(bool bWithDefaultIfThen)
        {
            // The new clause is linked back to this state through its constructor.
            m_clauseList.Add(new Clause(this, bWithDefaultIfThen));

            return (Clause)m_clauseList[m_clauseList.Count - 1];
        }

        public void AddClause(Clause objClause)
        {
            // A null clause is silently ignored.
            if (objClause == null)
                return;

            // Points the clause at this state. Its entry in any other state's list is left as it
            // is.
            objClause.StateObject = this;
            m_clauseList.Add(objClause);
        }

        public int RemoveClause(Clause objClause)
        {
            // The index is read before removal, because afterwards the clause is gone. When the
            // clause is absent, -1 is returned and Remove changes nothing.
            int idx = m_clauseList.IndexOf(objClause, 0, m_clauseList.Count);
            m_clauseList.Remove(objClause);
            return idx;
        }

        /// <summary>
        /// Returns the insertion index, or -1 when nothing was inserted. A null clause to insert
        /// gives -1. A null anchor inserts at the front. Otherwise the clause goes right after the
        /// anchor, e.g. [A,B] with anchor A and clause X becomes [A,X,B] and returns 1. An anchor
        /// not in the list gives -1.
        /// </summary>
        public int InsertClause(Clause objClauseBefore, Clause objClauseInsert)
        {
            int i;

            if (objClauseInsert == null)
                i = -1;
            else if (objClauseBefore == null)
                i = 0;
            else
            {
                i = m_clauseList.IndexOf(objClauseBefore, 0, m_clauseList.Count);
                if (i > -1)
                    ++i;
            }

            if (i > -1)
            {
                objClauseInsert.StateObject = this;
                m_clauseList.Insert(i, objClauseInsert);
            }
            return i;
        }

        /// <summary>
        /// Forwards to the clause at that index and returns null when the index is past the end.
        /// </summary>
        public IfExpression AddIfExpression(int nClauseIdx)
        {
            Clause objClause = GetClause(nClauseIdx);
            if (objClause != null)
                return objClause.AddIfExpression();
            return null;
        }

        /// <summary>
        /// Does nothing when the index is past the end.
        /// </summary>
        public void AddIfExpression(int nClauseIdx, IfExpression objIfExprn)
        {
            Clause objClause = GetClause(nClauseIdx);
            if (objClause != null)
                objClause.AddIfExpression(objIfExprn);
        }


        public ThenAction AddThenAction(int nClauseIdx)
        {
            Clause objClause = GetClause(nClauseIdx);
            if (objClause != null)
                return objClause.AddThenAction();
            return null;
        }

        public void AddThenAction(int nClauseIdx, ThenAction objThenActn)
        {
            Clause objClause = GetClause(nClauseIdx);
            if (objClause != null)
                objClause.AddThenAction(objThenActn);
        }

        /// <summary>
        /// Returns false when the controller is null or any clause fails. Each clause starts from
        /// the original next-state value, and the loop stops at the first clause whose conditions
        /// come out true. Example: clause 1 false (sets -1), clause 2 true jumping to 3, gives 3.
        /// When no clause fires, the last clause sets -1. An empty list leaves the value unchanged.
        /// </summary>
        public bool Execute(ETController Controller, ref Int32 nNextState)
        {
            if (Controller == null)
                return false;
            bool bStopLooping = false;
            int nSaveStateNum = nNextState;
            foreach (Clause objClause in m_clauseList)
            {
                // Resets the working copy so an earlier clause's -1 does not leak into the next
                // clause.
                nSaveStateNum = nNextState;
                if (objClause != null)  // not a null clause
                {
                    // The clause writes its condition outcome into bStopLooping, which is what
                    // ends the loop below.
                    if (!objClause.Execute(Controller, ref nSaveStateNum, ref bStopLooping))
                    {
                        return false;
                    }
                }

                if (bStopLooping)
                    break;
            }
            nNextState = nSaveStateNum;

            return true;
        }

        /// <summary>
        /// Copies every clause through Clause.Copy; AddClause then relinks each copy to the new
        /// state.
        /// </summary>
        public State Copy()
        {
            State objCopy = new State();
            foreach (Clause objClause in m_clauseList)
            {
                objCopy.AddClause(objClause.Copy());
            }
            return objCopy;
        }

        #region ISerializable Members
        /// <summary>
        /// Restores only the clause list. Each clause rebuilds itself through its own serialization
        /// constructor.
        /// </summary>
        public State(SerializationInfo info, StreamingContext context)
        {
            m_clauseList = info.GetValue("m_clauseList", typeof(ArrayList)) as ArrayList;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("m_clauseList", m_clauseList);
        }
        #endregion

    }



    /// <summary>
    /// A Clause is an if-then-else paragraph that has an array of if conditions and
    /// an array of actions to be executed.
    /// </summary>
    [Serializable()]
    public class Clause : ISerializable
    {
        // member variables
        private Int32 m_startRow = 0;		// the row number of the cell where the clause begins, only used in UI for GUI updates
        private Int32 m_endRow = 0;		// the row number of the cell where the clause ends, similar to above
        /// <summary>
        /// Only the exact string "AND" gives AND logic; any other value, null included, is treated
        /// as OR in Execute.
        /// </summary>
        private String m_ifLogicOper;		// the boolean operator between if expressions in a clause
        private ArrayList m_ifExprnsList = new ArrayList();		// list of if expressions (IfExpression objects).
        private ArrayList m_thenActsList = new ArrayList();		// list of then actions (ThenAction objects)
        private State m_stateObj = null;			// this object is used only by the UI designer for accessing state map. Each IfExpression object can be referred to only one state map OR global/visible/hidden variable.
        /// <summary>
        /// Subscribers are not written out, and the serialization constructor clears the field, so
        /// handlers must subscribe again after loading.
        /// </summary>
        [NonSerialized]
        private UpdateResultHandler m_updateResHandler = null;
        /// <summary>
        /// Clause code itself never sets this flag apart from deserialization; it is changed only
        /// through the property.
        /// </summary>
        private bool m_pulseTriggerOutUsed = false;

        /// <summary>
        /// Explicit accessors lock the instance while subscribing or unsubscribing. Execute reads
        /// the field without taking that lock.
        /// </summary>
        public event UpdateResultHandler UpdateRes
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_updateResHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_updateResHandler -= value; }
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public ArrayList ThenActionsList
        {
            get { return m_thenActsList; }
        }

        public bool PulseTriggerOutUsed
        {
            get { return m_pulseTriggerOutUsed; }
            set { m_pulseTriggerOutUsed = value; }
        }

        public Int32 StartRow
        {
            get { return m_startRow; }
            set { m_startRow = value; }
        }

        public Int32 EndRow
        {
            get { return m_endRow; }
            set { m_endRow = value; }
        }

        /// <summary>
        /// A plain back-reference. No check ties it to the state whose list actually holds this
        /// clause.
        /// </summary>
        public State StateObject
        {
            get { return m_stateObj; }
            set { m_stateObj = value; }
        }

        public String IfLogicOperator
        {
            get { return m_ifLogicOper; }
            set { m_ifLogicOper = value; }
        }

        public Int32 IfExpressionCount
        {
            get
            {
                return m_ifExprnsList.Count;
            }
        }

        public Int32 ThenActionCount
        {
            get
            {
                return m_thenActsList.Count;
            }
        }

        /// <summary>
        /// Leaves StartRow and EndRow at 0, the operator null and both lists empty.
        /// </summary>
        public Clause()
        {
            // Empty constructor for UI designer
        }

        public Clause(State objState)
        {
            m_stateObj = objState;
        }

        /// <summary>
        /// With true, adds one blank if expression and one blank then action.
        /// </summary>
        public Clause(State objState, bool bWithDefaultIfThen)
        {
            m_stateObj = objState;
            if (bWithDefaultIfThen)
            {
                AddIfExpression();
                AddThenAction();
            }
        }

        /// <summary>
        /// Has no owning state until AddClause(Clause) or InsertClause sets one.
        /// </summary>
        public Clause(bool bWithDefaultIfThen)
        {
            if (bWithDefaultIfThen)
            {
                AddIfExpression();
                AddThenAction();
            }
        }

        /// <summary>
        /// Returns the expression just appended.
        /// </summary>
        public IfExpression AddIfExpression()
        {
            m_ifExprnsList.Add(new IfExpression());
            return (IfExpression)m_ifExprnsList[m_ifExprnsList.Count - 1];
        }

        public void AddIfExpression(IfExpression objIfExprn)
        {
            m_ifExprnsList.Add(objIfExprn);
        }

        /// <summary>
        /// RemoveIfExpression removes this if expressioion from ArrayList m_ifExprnsList
        /// </summary>
        public void RemoveIfExpression(Int32 nIdx)
        {
            if (nIdx >= m_ifExprnsList.Count)
                return;
            IfExpression index = (IfExpression)m_ifExprnsList[nIdx];
            m_ifExprnsList.Remove(index);
        }

        /// <summary>
        /// RemoveThenAction removes this then action from ArrayList m_thenActsList
        /// </summary>
        public void RemoveThenAction(Int32 nIdx)
        {
            if (nIdx >= m_thenActsList.Count)
                return;
            ThenAction index = (ThenAction)m_thenActsList[nIdx];

            m_thenActsList.Remove(index);
        }

        public ThenAction AddThenAction()
        {
            ThenAction objNewThenAction = new ThenAction();

            m_thenActsList.Add(objNewThenAction);
            return (ThenAction)m_thenActsList[m_thenActsList.Count - 1];
        }

        public void AddThenAction(ThenAction objThenAction)
        {
            m_thenActsList.Add(objThenAction);
        }

        public IfExpression GetIfExpression(Int32 nIdx)
        {
            if (nIdx >= m_ifExprnsList.Count)
                return null;
            return (IfExpression)m_ifExprnsList[nIdx];
        }

        /// <summary>
        /// Returns an empty string for an index past the end.
        /// </summary>
        public String GetIfExpressionStr(Int32 nIdx)
        {
            if (nIdx >= m_ifExprnsList.Count)
                return "";
            IfExpression objIfExprn = (IfExpression)m_ifExprnsList[nIdx];
            return objIfExprn.GetExpressionStr();
        }

        /// <summary>
        /// The operator list comes from the first if expression only; null when the clause has
        /// none.
        /// </summary>
        public System.Collections.Specialized.StringCollection GetIfOperatorList()
        {
            if (m_ifExprnsList.Count < 1)
                return null;
            IfExpression objIfExpression = (IfExpression)m_ifExprnsList[0];

            if (objIfExpression != null)
                return objIfExpression.GetIfOperatorList();

            return null;
        }

        public ThenAction GetThenAction(Int32 nIdx)
        {
            if (nIdx >= m_thenActsList.Count)
                return null;
            return (ThenAction)m_thenActsList[nIdx];
        }

        /// <summary>
        /// Returns an empty string for an index past the end.
        /// </summary>
        public String GetThenActionsStr(Int32 nIdx)
        {
            if (nIdx >= m_thenActsList.Count)
                return "";
            ThenAction objThenAction = (ThenAction)m_thenActsList[nIdx];
            return objThenAction.GetActionStr();
        }

        /// <summary>
        /// bRes returns the combined condition outcome, which State uses as its stop flag.
        /// nNextState receives the state chosen by the actions, or -1 when the conditions fail. The
        /// return value is false when the controller is null or an expression or action fails.
        /// </summary>
        public bool Execute(ETController Controller, ref Int32 nNextState, ref bool bRes)
        {
            if (Controller == null)
                return false;

            bool result = false;
            bool more = true;
            // Row handed to the UpdateRes handler, advancing by one for each expression so the UI
            // can mark each row in turn.
            int currrow = StartRow;
            bool stopLooping = false;

            //Deterimine initial reuslt value
            if ((m_ifExprnsList.Count > 0) && (m_ifLogicOper == "AND"))
                bRes = true;
            else
                bRes = false;

            // AND starts from true and OR from false, so each result folds in directly. Example
            // with AND: true then false gives false, and the actions are skipped. AND with no
            // expressions starts false, so an empty clause never fires.
            foreach (IfExpression objIfExpression in m_ifExprnsList)
            {
                more = objIfExpression.Execute(Controller, ref result, ref stopLooping);
                // An expression that asks to stop ends the clause at once: no actions run and
                // nNextState is left untouched.
                if (stopLooping)
                    return more;

                // A result is folded in only when the expression reports success.
                if (more)
                {
                    if (m_ifLogicOper == "AND")
                        bRes = (bRes == false) ? false : result;
                    else
                        bRes = (bRes == true) ? true : result;
                }
                // Notifies the handler even when the result was not folded in.
                if (m_updateResHandler != null) m_updateResHandler(currrow++, objIfExpression);
            }

            // Actions run only when the last expression succeeded and the conditions hold;
            // otherwise nNextState becomes -1.
            if (more && (bRes != false))
            {
                int nSaveStateNum = nNextState;
                ArrayList objPulseTrigThenActns = new ArrayList();
                ArrayList objNewStateThenActns = new ArrayList();
                ArrayList objStopThenActns = new ArrayList();
                // First pass: plain actions run at once, while the rest are sorted into groups
                // that run later. A Pulse Trigger Out runs at once unless the deferred group
                // already holds something. For example, [Exit HDT for All, Pulse Trigger Out]
                // defers both actions, but [Pulse Trigger Out, Exit HDT for All] runs the pulse
                // first.
                foreach (ThenAction objThenAction in m_thenActsList)
                {
                    nSaveStateNum = nNextState;
                    if (objThenAction.Action == "Pulse Trigger Out" && objPulseTrigThenActns.Count > 0)
                        objPulseTrigThenActns.Add(objThenAction);
                    else if (objThenAction.Action == "Exit HDT for All" || objThenAction.Action == "Exit Resume for All" || objThenAction.Action == "Exit RIP for All" || objThenAction.Action == "Enter HDT for All")
                        objPulseTrigThenActns.Add(objThenAction);
                    else if (objThenAction.Action == "Go to State")
                    {
                        objNewStateThenActns.Add(objThenAction);
                        continue;
                    }
                    else if (objThenAction.Action == "Stop")
                    {
                        objStopThenActns.Add(objThenAction);
                        continue;
                    }
                    else if (!objThenAction.Execute(Controller, ref nSaveStateNum))
                    {
                        more = false;
                        break;
                    }
                }

                // Tracks the state value produced by the previous grouped action.
                int nCurrStateNum = nNextState;
                foreach (ThenAction objThenAction in objPulseTrigThenActns)
                {
                    if (!more)
                        break;
                    nSaveStateNum = nNextState;
                    more = objThenAction.Execute(Controller, ref nSaveStateNum);
                    // A pulse may not change the state: its result is replaced by the value from
                    // the previous grouped action.
                    if (objThenAction.Action == "Pulse Trigger Out")
                        nSaveStateNum = nCurrStateNum;

                    nCurrStateNum = nSaveStateNum;
                    if (!more)
                        break;
                }

                // Only the first Go to State is executed, because the loop breaks after one item.
                foreach (ThenAction objThenAction in objNewStateThenActns)
                {
                    if (!more)
                        break;
                    nSaveStateNum = nNextState;
                    more = objThenAction.Execute(Controller, ref nSaveStateNum);
                    break;
                }

                // Only the first Stop is executed. It runs after Go to State, so its state value
                // wins when both are present.
                foreach (ThenAction objThenAction in objStopThenActns)
                {
                    if (!more)
                        break;
                    nSaveStateNum = nNextState;
                    more = objThenAction.Execute(Controller, ref nSaveStateNum);
                    break;
                }

                // The action that ran last decides the outgoing state; with no actions at all,
                // nNextState keeps its incoming value.
                nNextState = nSaveStateNum;
            }
            else
                nNextState = -1;

            return more;
        }

        /// <summary>
        /// The copy shares the UpdateRes handler and the owning state, but receives its own copies
        /// of every expression and action.
        /// </summary>
        public Clause Copy()
        {
            Clause objCopy = new Clause();
            objCopy.m_updateResHandler = this.m_updateResHandler;
            objCopy.StartRow = this.StartRow;
            objCopy.EndRow = this.EndRow;
            objCopy.IfLogicOperator = this.IfLogicOperator;
            objCopy.StateObject = this.m_stateObj;
            foreach (IfExpression objIfExpression in m_ifExprnsList)
            {
                objCopy.AddIfExpression(objIfExpression.Copy());
            }
            foreach (ThenAction objThenAction in m_thenActsList)
            {
                objCopy.AddThenAction(objThenAction.Copy());
            }
            return objCopy;
        }

        /// <summary>
        /// Forwards the controller to every expression and action, in list order.
        /// </summary>
        public void ReplaceGlobalObjects(ETController controller)
        {
            foreach (IfExpression objIfExpression in m_ifExprnsList)
                objIfExpression.ReplaceGlobalObjects(controller);
            foreach (ThenAction objThenAction in m_thenActsList)
                objThenAction.ReplaceGlobalObjects(controller);
        }

        #region ISerializable
        public Clause(SerializationInfo info, StreamingContext context)
        {
            // Need to do this in case previous block was too small
            m_updateResHandler = null;
            m_ifExprnsList = new ArrayList();
            m_thenActsList = new ArrayList();
            m_pulseTriggerOutUsed = false;

            // Each entry is read separately, so an absent entry only resets its own field:
            // StartRow 1, EndRow 2, operator "AND", empty lists and a cleared pulse flag.
            try { m_startRow = (Int32)info.GetValue("m_startRow", typeof(Int32)); }
            catch { m_startRow = 1; }

            try { m_endRow = (Int32)info.GetValue("m_endRow", typeof(Int32)); }
            catch { m_endRow = 2; }

            try { m_ifLogicOper = info.GetValue("m_ifLogicOper", typeof(String)) as String; }
            catch { m_ifLogicOper = "AND"; }

            // The fallback is a fresh state holding one default clause, not the state whose list
            // contains this clause.
            try { m_stateObj = info.GetValue("m_stateObj", typeof(State)) as State; }
            catch { m_stateObj = new State(true); }

            try { m_ifExprnsList = info.GetValue("m_ifExprnsList", typeof(ArrayList)) as ArrayList; }
            catch { m_ifExprnsList = new ArrayList(); }

            try { m_thenActsList = info.GetValue("m_thenActsList", typeof(ArrayList)) as ArrayList; }
            catch { m_thenActsList = new ArrayList(); }

            try { m_pulseTriggerOutUsed = (bool)info.GetValue("m_pulseTriggerOutUsed", typeof(bool)); }
            catch { m_pulseTriggerOutUsed = false; }
        }

        /// <summary>
        /// Writes every field except the handler, including the back-reference to the owning state.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("m_startRow", m_startRow);
            info.AddValue("m_endRow", m_endRow);
            info.AddValue("m_ifLogicOper", m_ifLogicOper);
            info.AddValue("m_stateObj", m_stateObj);
            info.AddValue("m_ifExprnsList", m_ifExprnsList);
            info.AddValue("m_thenActsList", m_thenActsList);
            info.AddValue("m_pulseTriggerOutUsed", m_pulseTriggerOutUsed);
        }
        #endregion
    }
}
