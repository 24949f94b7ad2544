using System;
using System.Collections;

using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Functions.Registers
{
	public class RegisterUtilities
	{
        [NonSerialized]
        protected static Platform pCurPlatform = Platform.Current;

        public RegisterUtilities()
        {
        }

        /// <summary>
        /// Build the Machine Specific register list.
        /// Register 300C001210B is included regardless of the build privilege.
        /// </summary>
        public static ArrayList GetMSRList(int node, int core)
        {
            ArrayList regLst = new ArrayList();
            regLst.Add("300C001210B");

            // The exception list holds register IDs, not Register objects, because
            // GetCurrBuildRegList matches it against register.ID; this ID passes the privilege
            // check even when its BuildPrivilege is above the build's.
            ArrayList regList = GetCurrBuildRegList(node, core, REG_CLASS.MSR, regLst);
            return regList;
        }


        /// <summary>
        /// Build the System Register list group.
        /// </summary>
        public static ArrayList GetSRBList(int node, int core)
        {
            Register register;
            ArrayList regList;

            // Internal builds get every SRB register; other builds get only the fixed ID list
            // below, whatever each register's BuildPrivilege says.
            if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL)
            {
                // Get all
                regList = RegisterUtilities.pCurPlatform[node, core].RegisterArray.RegistersByClass(REG_CLASS.SRB);
            }
            else
            {
                // Get Restricted
                regList = new ArrayList();

                // Order here sets display order. An ID the core does not define is skipped, so the
                // list may list IDs a given part lacks.
                string[] ids = new string[]
								   {
									   // CPU Class
									   "20000000000", "20100000228", "2000000010A",

									   // Price, Speed
									   "20000000001", "201000002A8",

									   // NX
									   "20000000002",

									   // Cycles
									   "20000000003", "20000000004",

									   // Temperature
									   "20000000005", "20000000248", "20000000006",

									   // Time Stamp Counter
									   "200000000E1", "200000000E3", "200000000E0", "200000000E4", "200000000E5", "200000000E2",
									   // Instruction-based sampling
									   "200000000A1", "200000000A3", "200000000A0", "200000000A4", "200000000A5", "200000000A2",
									   // Instruction-based sampling
									   "20000000081", "20000000083", "20000000080", "20000000084", "20000000085", "20000000082",
									   // Instruction-based sampling
									   "200000000C1", "200000000C3", "200000000C0", "200000000C4", "200000000C5", "200000000C2",


									   // Performance Monitors
									   "20000000218", "2000000021C",

									   // DFT CL0
									   "200000000AA", "200000000AB", "200000000AC", "200000000AD",

									   // DFT CL1
									   "2000000008A", "2000000008B", "2000000008C", "2000000008D",

									   // DFT CL2
									   "200000000CA", "200000000CB", "200000000CC", "200000000CD"
								   };

                foreach (string id in ids)
                {
                    register = pCurPlatform[node, core].RegisterArray.RegByID(id);
                    if (register != null)
                        regList.Add(register);
                }
            }
            return regList;
        }
        /// <summary>
        /// Get General Purpose Registers.
        /// </summary>
        public static ArrayList GetGPRList(int node, int core)
        {
            // No exceptions, so only privilege decides which GPRs appear.
            ArrayList regList = GetCurrBuildRegList(node, core, REG_CLASS.GPR, null);
            return regList;
        }


		/// <summary>
		/// Build the platform-specific register list from the register files.
		/// The registers are selected based on the build.
        /// Pass in null to ignore regExc.
		/// </summary>
        private static ArrayList GetCurrBuildRegList(int node, int core, REG_CLASS regClass, ArrayList regExc)
		{
            ArrayList regBuildList = new ArrayList();
			ArrayList regClassList;

			// A negative core means a node-level lookup through the platform's node indexer
			// instead of a core.
			if (core >= 0)
			{
                regClassList = RegisterUtilities.pCurPlatform[node, core].RegisterArray.RegistersByClass(regClass);
			}
			else
			{   // Should be only REG_CLASS.NODE
                regClassList = RegisterUtilities.pCurPlatform[node].RegisterArray.RegistersByClass(regClass);
			}

            // An unknown class can give null; the result is then an empty list, never null.
            if(regClassList != null)
			{
    			foreach (Register register in regClassList)
	    		{
                    if (register != null)
                    {
                        // Privilege levels are ordered, so a register is kept when its level is at
                        // or below the build's; regExc only adds registers, never removes them.
                        if (register.BuildPrivilege <= Build.ACCESS_PRIVILEGE || (regExc != null && regExc.Contains(register.ID)))
                        {
                            regBuildList.Add(register);
                        }
                    }
    			}
            }            
            
            return regBuildList;
		}

        /// <summary>
        /// This is called to build the external version of register list in User Config
        /// </summary>
        public static RegisterList GetCurrBuildRegList(RegisterList regList)
        {
            Register register;
            RegisterList regBuildList = new RegisterList();

            // A null input yields an empty list, not null.
            if (regList != null)
            {
                for (int iReg = 0; iReg < regList.Registers.Count; iReg++)
                {
                    // Entries that are not Register instances turn to null through "as" and are
                    // dropped rather than throwing.
                    register = regList.Registers[iReg] as Register;

                    if (register != null)
                    {
                        if (register.BuildPrivilege <= Build.ACCESS_PRIVILEGE)
                        {
                            regBuildList.Add(register);
                        }
                    }
                }
            }

            return regBuildList;
        }

    }
}
