/*
 * Builds, edits and runs an ordered list of custom actions held in an ActionControllerData.
 * Actions are added from registers or prebuilt objects, reordered or removed by index, then
 * executed in order by RunScript. Each resume step sets m_waitForHDTOn and makes RunScript pump UI
 * events until the flag clears. The flag clears either when the JTAG layer reports all debug-ready
 * lines high, or when an optional polling timer forces debug mode again. Assigning ControllerData
 * replaces the list and rebinds each register step to a live register.
 */
using System;
using System.Collections;
using System.Timers;
using System.Windows.Forms;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.CustomActionFeature
{
    public class CustomActionController : IHDTController
    {
        /// <summary>
        /// Raised before each step with the 1-based step number and the total count, so a run of 3
        /// steps reports (1,3), (2,3), (3,3).
        /// </summary>
        public event ActionChangeEventHandler OnActionProcess;

        private ActionControllerData m_controllerData;
        private System.Timers.Timer  m_timer;
        /// <summary>
        /// Set by resume steps and cleared by TimerElapsed or OnDBReadyAssertedAll. While it is
        /// true, RunScript does not move on to the next step.
        /// </summary>
        private Boolean              m_waitForHDTOn;

        public CustomActionController() 
        {
            m_waitForHDTOn = false;
            m_controllerData = new ActionControllerData();

            m_timer = new System.Timers.Timer();
            m_timer.Elapsed += new ElapsedEventHandler(TimerElapsed);

            // The handler is attached to a static event, so the controller stays referenced until
            // Dispose removes it.
            JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate(OnDBReadyAssertedAll);
        }


        public void Dispose()
        {
            // Removing a new delegate for the same target and method detaches the handler attached
            // in the constructor.
            JTagOperation.OnDBReadyAssertedAll -= new JTagOperation.JTagOperationDelegate(OnDBReadyAssertedAll);
        }


        public System.Collections.ArrayList ActionList
        {
            get { return m_controllerData.m_actionList; }
        }

        /// <summary>
        /// Returns the grid object of the first list entry whose action kind and register ID match,
        /// or null when none match or the list is empty.
        /// </summary>
        private HDTGridObject GetGridObject(CustomAction customAction)
        {
            int first = 0;
            HDTGridObject gridObject = null;

            for (first = 0; first < m_controllerData.m_actionList.Count && gridObject == null; first++)
            {
                if (((CustomAction)m_controllerData.m_actionList[first]).Equals(customAction))
                {
                    gridObject = ((CustomAction)(m_controllerData.m_actionList[first])).GridObject;
                }
            }

            return gridObject;
        }

        public string GetName(PCIRegister pcireg)
        {
            // For example, name "R", bus 0, device 24, function 3 gives "R (Bus 0 Dev24 Fun3)",
            // with no space after "Dev" or "Fun".
            return pcireg.Name + " (Bus " + pcireg.Bus + " Dev" + pcireg.Device + " Fun" + pcireg.Function + ")";
        }
       
        public HDTGridObject AddTargetValue(Register register) 
        {
            int node = -1;
            int core = -1;

            // Both outputs start at -1. A register that the platform does not tie to a node or
            // core leaves them at -1.
            Platform.Current.GetNodeCore(register, out node, out core);
            CustomAction action = new CustomAction(Action.REGISTERACTION, register, node, core);

            // A PCI register with no node or core is recorded by bus, device, function and name
            // instead. RestoreControllerData uses these fields to look it up again.
            if (node == -1 && core == -1 && register is PCIRegister)
            {
                action.DevID = LANLETRA.HDT.Functions.PCB.Platform.GetDeviceId(register as PCIRegister);
                action.Bus = (register as PCIRegister).Bus;
                action.Device = (register as PCIRegister).Device;
                action.Function = (register as PCIRegister).Function;
                action.PciName = register.Name;
                action.Name = GetName(register as PCIRegister);
            }
            
            m_controllerData.m_actionList.Add(action);
            // The returned grid object starts with data "0", as set by the CustomAction
            // constructor.
            return action.GridObject;
        }

        public void AddAction(CustomAction objAction)
        {
            if (objAction != null)
            {
                m_controllerData.m_actionList.Add(objAction);
            }
        }

        public void RunScript()
        {
            int actionIndex;
            string nodeText;
            string coreText;
            string numberText;
            int nodeIndex;
            int coreIndex;

            for (int i = 0; i < ActionList.Count; i++)
            {
                CustomAction action = (CustomAction)ActionList[i];

                if (OnActionProcess != null)
                {
                    OnActionProcess(i + 1, ActionList.Count);
                }

                switch (action.GridAction)
                {
                    case Action.ENTER_HDT:
                        JTagOperation.EnterHDTDebugModeAll();
                        break;
                    case Action.EXIT_HDT:
                        // Set before RESUME so that a Break notification raised while the cores start
                        // cannot be lost, which would leave the wait loop below spinning forever.
                        m_waitForHDTOn = true;

                        // ActionValue is a hex number of seconds. An empty value resumes without a
                        // timeout, so the step waits only for the debug-ready notification.
                        if (action.ActionValue != null && action.ActionValue != string.Empty)
                        {
                            StartPolling(action.ActionValue);
                        }
                        JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME);
                        break;
                        
                    case Action.EXIT_RES:
                        m_waitForHDTOn = true;
                        
                        // Sets a fixed bit mask in a register looked up by fixed ID on every core
                        // of every node, before the resume.
                        foreach (Node node in Platform.Current.NodeList) 
                        {
                            foreach(Core core in node.Cores)
                            {
	                            Register reg = core.RegisterArray.RegByID("10000000008");
            		            Register.SetBits(reg,	0x00010000 );
                            }
                        }
                        if (action.ActionValue != null && action.ActionValue != string.Empty)
                        {
                            StartPolling(action.ActionValue);
                        }
                        JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_IP);
                        break;
                    case Action.EXIT_RIP:
                        m_waitForHDTOn = true;
                        
                        if (action.ActionValue != null && action.ActionValue != string.Empty)
                        {
                            StartPolling(action.ActionValue);
                        }

                        JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_IP);
                        break;
                    case Action.SINGLE_STEP:
                        if (action.ActionValue != null && action.ActionValue != string.Empty)
                        {
	                        // The value must hold a node text and a core text separated by a
	                        // comma.
	                        actionIndex = action.ActionValue.IndexOf(',');
	                        nodeText = action.ActionValue.Substring(0,actionIndex);
	                        coreText = action.ActionValue.Substring(actionIndex+1);

			                // If either side selects all, every CPU steps.
			                if(nodeText == "All Nodes" || coreText == "All Cores")
				                JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.SINGLE_STEP);
			                else if(nodeText!=string.Empty && coreText!=string.Empty)
			                {
				                // Skips the first five characters of each text and parses the rest
				                // as a decimal index, so "Node 2,Core 1" steps node 2, core 1.
				                numberText = nodeText.Substring(5);
				                nodeIndex = int.Parse(numberText);
				                numberText = coreText.Substring(5);
				                coreIndex = int.Parse(numberText);
				                JTagOperation.MiscFunction(Platform.Current[nodeIndex, coreIndex].CoreMask, MISC_FUNCTION.SINGLE_STEP);
			                }
                        }
                        break;
                    case Action.REGISTERACTION:
                        switch (action.REGISTERACTION)
                        {
                            case RegisterAction.WRITE:
                                action.GridObject.WriteTarget();
                                break;
                            case RegisterAction.READ:
                                action.GridObject.ReadTarget();
                                break;
                            case RegisterAction.SET_BITS:
                                if (action.ActionValue != null && action.ActionValue != string.Empty)
                                {
                                    // ActionValue is parsed as hex, so "0F" gives the mask 0x0F.
                                    SetBits(action, Convert.ToUInt64(action.ActionValue, 16));
                                }
                                break;
                            case RegisterAction.CLEAR_BITS:
                                if (action.ActionValue != null && action.ActionValue != string.Empty)
                                {
                                    ClearBits(action, Convert.ToUInt64(action.ActionValue, 16));
                                }
                                break;
                        }
                        break;
                }

                // Pumps Windows Forms messages so the UI stays responsive and the flag can be
                // cleared by the timer or the JTAG notification. Control steps and register steps
                // never set the flag, so for them this loop ends at once.
                while (m_waitForHDTOn == true)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
        }

        public void StartPolling(string intervaltime)
        {
            // The text is hex seconds, so "1E" gives 30 and a 30000 ms interval. Zero starts no
            // timer and leaves the wait to the debug-ready notification.
            int interval = Convert.ToInt32(intervaltime, 16);

            if (interval != 0)
            {
                m_timer.Interval = interval * 1000;
                m_timer.Start();
            }
        }

        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread. Stopping first makes the timer
        /// fire once per StartPolling.
        /// </summary>
        private void TimerElapsed(Object sender, ElapsedEventArgs e)
        {
            m_timer.Stop();

            // If the debug-ready notification already cleared the flag, the timer does nothing.
            if (m_waitForHDTOn == true)
            {
                JTagOperation.EnterHDTDebugModeAll();
                m_waitForHDTOn = false;
            }
        }

        public bool ReaderMode
        {
            get { return m_controllerData.m_readerMode; }
        }

        private void SetBits(CustomAction action, UInt64 bits)
        {
            // Reads the register behind the grid object, ORs in the mask, and writes it back, so a
            // value of 0x10 with mask 0x0F becomes 0x1F.
            LANLETRA.HDT.Functions.Registers.Register reg = (action.GridObject as HDTGridObject).TargetData as 
                                                        LANLETRA.HDT.Functions.Registers.Register;
            reg.ReadTarget();
            reg.Value |= bits;
            reg.WriteTarget();
        }

        private void ClearBits(CustomAction action, UInt64 bits)
        {
            LANLETRA.HDT.Functions.Registers.Register reg = (action.GridObject as HDTGridObject).TargetData as
                                                       LANLETRA.HDT.Functions.Registers.Register;
            reg.ReadTarget();
            UInt64 val = 0;
            // Setting the mask bits and then XORing them clears exactly those bits: 0x1F | 0x0F =
            // 0x1F, then 0x1F ^ 0x0F = 0x10, the same as value & ~mask.
            val = reg.Value | bits;
            reg.Value = val ^ bits;
            reg.WriteTarget();
        }

        /// <summary>
        /// Returns null when node is -1 or beyond the node list, or when core is beyond that node's
        /// cores. A core of -1 selects a node-level register.
        /// </summary>
        private Register GetRegister(int node, int core, string regID)
        {
            Register register = null;
            Platform platform = LANLETRA.HDT.Functions.PCB.Platform.Current;

            if (node != -1 && node < platform.NodeList.Count)
            {
                if (core == -1)
                {
                    register = platform[node].RegisterArray.RegByID(regID);
                }
                else if(core < ((Node)platform.NodeList[node]).Cores.Count)
                {
                    register = platform[node, core].RegisterArray.RegByID(regID);
                }
            }

            return register;
        }

        /// <summary>
        /// Rebuilds the list from loaded actions, giving each register step a new grid object bound
        /// to the current platform's register, with its saved ActionValue as data. Register steps
        /// with no node, core or PCI identity are skipped, and those whose register cannot be found
        /// are dropped. Control steps are kept unchanged.
        /// </summary>
        private void RestoreControllerData(System.Collections.ArrayList actionList)
        {
            Register register = null;
            m_controllerData.m_actionList.Clear();

            foreach (CustomAction action in actionList)
            {
                if (action.GridAction == Action.REGISTERACTION)
                {
                    if (action.Node == -1 && action.Core == -1)
                    {
                        if (action.Bus == -1 && action.Device == -1 && action.Function == -1 && action.PciName == string.Empty)
                        {
                            continue;
                        }

                        register = LANLETRA.HDT.Functions.PCB.Platform.GetPlatformRegister(action.Bus, action.Device, action.Function, action.PciName);
                    }
                    else
                    {
                        register = GetRegister(action.Node, action.Core, action.RegID);
                    }

                    if (register != null)
                    {
                        action.GridObject = new HDTGridTextBoxObject(register);
                        action.GridObject.Data = action.ActionValue;
                        m_controllerData.m_actionList.Add(action);
                    }
                }
                else
                {
                    m_controllerData.m_actionList.Add(action);
                }
            }
        }

        public ControllerData ControllerData
        {
            get { return m_controllerData; }
            set 
            {
                // Values of any other ControllerData type are ignored, leaving the current data as
                // it was.
                if (value is ActionControllerData)
                {
                    ActionControllerData data = value as ActionControllerData;

                    // Only when the loaded data equals the current data are the per-node core
                    // counts and keys copied. Otherwise the controller switches to reader mode,
                    // but the action list is restored in both cases.
                    if (m_controllerData.Equals(data))
                    {
                        m_controllerData.m_coresPerNode = data.m_coresPerNode;
                        m_controllerData.m_revKeys = data.m_revKeys;
                    }
                    else 
                    {
                        m_controllerData.m_readerMode = true;
                    }

                    RestoreControllerData(data.m_actionList); 
                }
            }
        }

        /// <summary>
        /// Removes the object by reference and inserts it at the target index. Moving index 1 down
        /// removes it, shifts index 2 to 1, and inserts at 2, which swaps the two.
        /// </summary>
        private void Swap(int indexFrom, int indexTo)
        {
            object obj = m_controllerData.m_actionList[indexFrom];
            m_controllerData.m_actionList.Remove(obj);
            m_controllerData.m_actionList.Insert(indexTo, obj);
        }

        public void MoveUp(int index)
        {
            // Requires an index of at least 1.
            Swap(index, index -1);
        }

        public void MoveDown(int index)
        {
            // Requires an index below Count - 1.
            Swap(index, index + 1);
        }

        public void Delete(int index)
        {
            m_controllerData.m_actionList.RemoveAt(index);
        }

        /// <summary>
        /// Only register steps can be renamed. Control steps return false and keep their name.
        /// </summary>
        public bool Rename(int index, string name)
        {
            CustomAction action = (CustomAction)m_controllerData.m_actionList[index];

            if (action.GridAction == Action.REGISTERACTION)
            {
                action.Name = name;
            }
            else
            {
                return false;
            }

            return true;
        }

        private void OnDBReadyAssertedAll(DBReadyState state)
        {
            // All debug-ready lines being high means the cores are back in debug mode. Clearing
            // the flag releases RunScript's wait, and stopping the timer keeps it from forcing
            // debug mode again.
            if (state == DBReadyState.ALL_HIGH)
            {
                m_waitForHDTOn = false;
                m_timer.Stop();
            }
        }
    }
}
