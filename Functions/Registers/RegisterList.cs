/*
 * Keeps one core's registers in an ArrayList and answers lookups by ID, name, partial name, class
 * and address with linear scans that return the first match or null. Static factories build lists
 * from register data, keeping entries whose inclusive revision range covers a key, or wrapping PCI
 * header and device data. AddCompoundRegisters and AddCombinationRegisters resolve member IDs
 * against registers already present, so they need a populated list. Add and Remove notify
 * OnAddRegister subscribers, but entries those two methods append bypass notification.
 */
using System;
using System.Collections;

namespace LANLETRA.HDT.Functions.Registers
{
	/// <summary>
	/// The register list class stores the valid register list for a CPU core.
	/// </summary>
	[Serializable]
	public class RegisterList
	{
		/// <summary>
		/// Holds Register objects, compound and combination ones included, and is serialized with
		/// the list, unlike the subscriber delegate.
		/// </summary>
		ArrayList registers;

		// Keep this member non-serializable...
		[NonSerialized]
		AddRegisterDelegate w;

		/// <summary>
		/// Only the registers list is initialized here; w starts null, as it also is after
		/// deserialization, so Add and Remove notify no one until a handler subscribes.
		/// </summary>
		public RegisterList()
		{
			registers = new ArrayList();
		}

		/// <summary>
		/// Appends without checking for duplicates, then passes the register and its current Value
		/// to any subscriber.
		/// </summary>
		public void Add(Register register)
		{
			registers.Add(register);
		
			if(w != null)
			{
				RegisterArgs args = new RegisterArgs(register.Value);
				w(register, args);
			}
		}

		/// <summary>
		/// ArrayList.Remove drops only the first equal entry and ignores absent ones, yet
		/// subscribers are notified either way, through the same delegate Add uses.
		/// </summary>
		public void Remove(Register register)
		{
			registers.Remove(register);
		
			if(w != null)
			{
				RegisterArgs args = new RegisterArgs(register.Value);
				w(register, args);
			}
		}

		/// <summary>
		/// Returns the live list, not a copy, and changes made through it raise no notification.
		/// </summary>
		public ArrayList Registers
		{
			get { return registers; }
		}

		public Register RegByID(string id)
		{
			// An empty id returns null without logging and a null id throws at Length; otherwise
			// the first exact ordinal match wins and a miss is logged.
			if(id.Length > 0)
			{
				foreach(Register reg in registers)
				{
					if(reg.ID == id)
						return reg;
				}
			
				Logger.log.Info("Could not find Register:" + id);
			}

			return null;
		}

		public ArrayList RegistersByClass(REG_CLASS registerClass)
		{
			ArrayList list = new ArrayList();
		
			foreach(Register reg in registers)
			{
				if(reg.RegisterType == registerClass)
					list.Add(reg);
			}

			return list; 
		}

		public Register RegisterByAddress_Class(UInt64 address, REG_CLASS registerClass)
		{
			foreach(Register reg in registers)
			{
				if(reg.RegisterType == registerClass && reg.Address == address)
					return reg;
			}
		
			return null;
		}

		public Register RegisterByName_Class(string name, REG_CLASS registerClass)
		{
			foreach(Register reg in registers)
			{
				if(reg.RegisterType == registerClass && reg.Name == name)
					return reg;
			}
		
			return null;
		}

		public Register RegisterByName(string name)
		{
			Register r = null;
			foreach(Register reg in registers)
			{
				if(reg.Name.Equals(name))
				{
					r = reg;
					break;
				}
			}
		
			return r;
		}

		public ArrayList RegistersByPartialName(string name)
		{
			ArrayList list = new ArrayList();
		
			foreach(Register reg in registers)
			{
				// IndexOf here is case- and culture-sensitive, and an empty name matches every
				// register.
				if(reg.Name.IndexOf(name) >= 0)
					list.Add(reg);
			}
		
			return list;
		}

		public static RegisterList CreateRegisterList(ArrayList registerDataArray, int revisionKey, UInt64 mask, int nodeIndex, bool hasSlave)
		{
			RegisterList registerList = new RegisterList();

			foreach(RegisterData rd in registerDataArray)
			{
				// Revision bounds are inclusive: with RevLow 2 and RevHigh 5, keys 2 through 5
				// keep the entry and 6 drops it.
				if(revisionKey >= rd.RevLow && revisionKey <= rd.RevHigh)
				{
					// The list under construction is handed to Create before this register is
					// added to it, and a null result is skipped.
					Register r = Register.Create(rd, mask, nodeIndex, registerList, hasSlave);
					if(r != null)
						registerList.Add(r);
				}
			}
			return registerList;
		}
	
		public void AddCompoundRegisters(ArrayList compoundRegisterDataArray, DB.DataStore dataStore, UInt64 mask, bool hasSlave)
		{
			foreach(CompoundRegisterData crd in compoundRegisterDataArray)
			{
				Register[] innerRegisters;
				int i = 0;

				// figure out how many registers there are...
				if( crd.Register1 != null) 
				{
					// Counts only the leading run of set ids: Register1 and Register2 set with
					// Register3 null gives 2, and any later ids are ignored.
					i++;
					if( crd.Register2 != null)
					{
						i++;
						if( crd.Register3 != null) 
						{
							i++;
							if( crd.Register4 != null)
							{
								i++;
								if( crd.Register5 != null) 
								{
									i++;
									if( crd.Register6 != null)
									{
										i++;
									}
								}
							}
						}
					}
				}

				// Throwing here abandons the remaining entries, while compounds already processed
				// stay in the list.
				if(i == 0)
				{
					throw new ApplicationException("not a compound register");
				}
			
				// Slots hold whatever RegByID returns, so an unknown id leaves a null inside the
				// compound.
				innerRegisters = new Register[i];
				if( crd.Register1 != null) 
				{
					innerRegisters[0] = RegByID(crd.Register1);
				
					if( crd.Register2 != null)
					{
						innerRegisters[1] = RegByID(crd.Register2);
					
						if( crd.Register3 != null) 
						{
							innerRegisters[2] = RegByID(crd.Register3);
						
							if( crd.Register4 != null)
							{
								innerRegisters[3] = RegByID(crd.Register4);
							
								if( crd.Register5 != null) 
								{
									innerRegisters[4] = RegByID(crd.Register5);
								
									if( crd.Register6 != null)
									{
										innerRegisters[5] = RegByID(crd.Register6);
									}
								}
							}
						}
					}
				}
			
				// Entries sharing the compound's ID are dropped before it is appended, so the
				// compound takes that ID's place without any notification.
				CompoundRegister r = new CompoundRegister(crd, innerRegisters, mask, hasSlave);
				RemoveRegisterFromList(r.ID);  // remove the list member used in the compound.

				// insert compound in list...
				registers.Add(r);
			}
		}
	
		public void AddCombinationRegisters(ArrayList combinationRegisterDataArray, int revisionKey, REG_DEPENDENT regDependency, UInt64 mask, bool hasSlave)
		{
			foreach(CombinationRegisterData crd in combinationRegisterDataArray)
			{
				// Unlike the compound pass, this filters on dependency and an inclusive revision
				// range, and leaves the referenced base registers in the list.
				if(regDependency == crd.Dependency && revisionKey >= crd.RevLow && revisionKey <= crd.RevHigh)
				{
					ArrayList baseRegs = new ArrayList();

					// Null or empty ids are skipped, but an id RegByID cannot find still adds a
					// null to baseRegs.
					if( crd.RegUniID0 != null && crd.RegUniID0.Length > 0)
						baseRegs.Add(RegByID(crd.RegUniID0));
				
					if( crd.RegUniID1 != null && crd.RegUniID1.Length > 0)
						baseRegs.Add(RegByID(crd.RegUniID1));
				
					if( crd.RegUniID2 != null && crd.RegUniID2.Length > 0)
						baseRegs.Add(RegByID(crd.RegUniID2));
				
					if( crd.RegUniID3 != null && crd.RegUniID3.Length > 0)
						baseRegs.Add(RegByID(crd.RegUniID3));
				
					CombinationRegister r = new CombinationRegister(crd, baseRegs, mask, hasSlave);
					registers.Add(r);
				}
			}
		}
	
		/// <summary>
		/// Matches each entry's ID after an as cast, and removal here raises no notification.
		/// </summary>
		void RemoveRegisterFromList(string RegUniID)
		{
			for(int i = 0; i < registers.Count; i++)
			{
				if((registers[i] as Register).ID == RegUniID) 
				{
					registers.Remove(registers[i] as Register);
				}
			}
		}

		/// <summary>
		/// No revision filtering: every header entry becomes a PCIRegister bound to the given bus,
		/// device and function.
		/// </summary>
		public static RegisterList CreatePCIRegisterList(ArrayList pciHeaderRegs, UInt64 cpuMask, int busNumber, int deviceNumber, int functionNumber)
		{
			RegisterList registerList = new RegisterList();
			foreach(RegisterData rd in pciHeaderRegs)
				registerList.Add(new PCIRegister(rd, cpuMask, busNumber, deviceNumber, functionNumber));

			return registerList;
		}

		public static RegisterList CreateHTRegisterList(ArrayList headerRegisters, UInt64 cpuMask, int busNumber, int deviceNumber, int functionNumber, int revKey, int deviceIDVendorID)
		{
			RegisterList registerList = CreatePCIRegisterList(headerRegisters, cpuMask, busNumber, deviceNumber, functionNumber);

			ArrayList deviceRegs = null;
		
			// Only these four exact values pick a device table; for any other, deviceRegs stays
			// null and the loop below throws NullReferenceException.
			if(deviceIDVendorID == 0x11001022)
				deviceRegs = DB.DataStore.Device11001022;
			else if(deviceIDVendorID == 0x11011022)
				deviceRegs = DB.DataStore.Device11011022;
			else if(deviceIDVendorID == 0x11021022)
				deviceRegs = DB.DataStore.Device11021022;
			else if(deviceIDVendorID == 0x11031022)
				deviceRegs = DB.DataStore.Device11031022;
		
			foreach(RegisterData rd in deviceRegs)
			{
				registerList.Add(new PCIRegister(rd, cpuMask, busNumber, deviceNumber, functionNumber, revKey));
			}

			return registerList;
		}

		/// <summary>
		/// Creates a RegisterList containing the regsiters referenced by the ids in the <c>subsetList</c> 
		/// </summary>
		/// <param name="subsetList">A list of register ids</param>
		/// <returns>A RegisterList containing the referenced register</returns>
		public RegisterList CreateSubsetListByID(ArrayList subsetList)
		{
			// The subset shares the same Register objects, keeps subsetList order including
			// repeats, skips unknown ids and starts with no subscribers.
			RegisterList newRegList = new RegisterList();
			
			foreach (String regID in subsetList)
			{
				Register reg = this.RegByID(regID);
				if(reg != null)
				{
					newRegList.Add(reg);
				}
			}

			return newRegList; 
		}

		// Event stuff.
		public event AddRegisterDelegate OnAddRegister
		{
			// Synchronized locks this instance, so concurrent subscribe and unsubscribe calls
			// cannot lose updates to w.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				w += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				w -= value;
			}
		}
	
		public delegate void AddRegisterDelegate(Registers.Register sender, RegisterArgs e);
	}
}
