/*
 * Holds the hardware-independent description of a register, taken from a database record and
 * checked when it is built. RegisterData copies the record's unique id, hex address, access right,
 * build privilege, register class and dependency, rejecting out-of-range enum codes, and leaves
 * other properties read straight from the stored record. CompoundRegisterData and
 * CombinationRegisterData build on the same checks and add the names of the other registers they
 * draw subfields from.
 */
using System;

using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Functions.Registers
{
	/// <summary>
	/// Data and methods of a <see cref="Register"/> that do not need any HW Access.
	/// </summary>
	[Serializable()]
	public class RegisterData
	{
		/// <summary>
		/// Kept so that Name, Description, ValueSize, the revision bounds and SubFields read the
		/// record live rather than copies taken at construction.
		/// </summary>
		protected RegisterRec m_registerRec;

		protected string m_regId;     // UniID
		protected ACCESS_RIGHT    m_access;
		protected BUILD_PRIVILEGE           m_buildPrivilege;
		protected REG_CLASS  m_registerType;
		protected REG_DEPENDENT                  m_dependency;
		protected int         m_fieldId;
		/// <summary>
		/// Starts as all ones and is replaced by the parsed record address in the constructor,
		/// which throws if that parse fails.
		/// </summary>
		protected ulong       m_address         = 0xFFFFFFFFFFFFFFFF;


		public RegisterData(RegisterRec registerRec)
		{
			try
			{
				m_registerRec = registerRec;				
				m_regId = registerRec.RegUniID;
				// The record address is parsed as hexadecimal, so "1A0" gives 0x1A0; a non-hex
				// string throws here and is reported through the catch below.
				m_address = Convert.ToUInt64(registerRec.Address, 16);
				// Each enum code must be below its MAX member before the cast, so a database code
				// of MAX or higher is rejected instead of becoming an undefined enum value.
				if (registerRec.AccessRight >= (int)ACCESS_RIGHT.MAX)
				{
					throw(new Exception("Invalid AccessRight value"));
				}
				m_access = (ACCESS_RIGHT) registerRec.AccessRight;
				if (registerRec.BuildPrivilege >= (int)BUILD_PRIVILEGE.MAX)
				{
					throw(new Exception("Invalid BuildPrivilege value"));
				}
				m_buildPrivilege = (BUILD_PRIVILEGE) registerRec.BuildPrivilege;
				if (registerRec.RegClass >= (int)REG_CLASS.MAX)
				{
					throw(new Exception("Invalid RegClass value: registerRec.RegClass >= (byte)REG_CLASS.MAX"));
				}
				m_registerType = (REG_CLASS) registerRec.RegClass;
				if (registerRec.RegDependent >= (int)REG_DEPENDENT.MAX)
				{
					throw(new Exception("Invalid RegDependent value"));
				}
				m_dependency = (REG_DEPENDENT) registerRec.RegDependent;
				m_fieldId = registerRec.FieldId;
				
			}
			catch(Exception ex) 
			{
				// Every failure, including the address parse, is written to the console and
				// rethrown as ApplicationException carrying the full inner exception text, so
				// callers only see that one exception type.
				Console.WriteLine("Invalid Value in DB: " + ex.ToString());
				throw new System.ApplicationException("Invalid Value in DB:" + ex.ToString());
			}
			
		}

		public int ValueSize
		{ 
			get 
			{ 
				return m_registerRec.ValueSizeInBits; 
			}
		}

		public ulong Address
		{
			get
			{
				return m_address;
			}
		}


		public string Name
		{
			get 
			{
				return m_registerRec.Name; 
			}
		}
		
		public string RegId 
		{ 
			get 
			{
				return m_regId; 
			}
		}

		public string  Description
		{
			get 
			{
				return m_registerRec.Description ; 
			}
		}

		public ACCESS_RIGHT  Access
		{ 
			get 
			{ 
				return m_access; 
			}
		}

		public  BUILD_PRIVILEGE  BuildPrivilege
		{
			get 
			{
				return m_buildPrivilege; 
			}
		}

		public REG_CLASS  RegisterType
		{
			get 
			{
				return m_registerType; 
			}
		}

		public REG_DEPENDENT  Dependency
		{
			get 
			{
				return m_dependency;
			}
		}

		public int RevLow
		{
			get
			{
				return m_registerRec.CPURev_Low;
			}
		}

		public int RevHigh
		{
			get
			{
				return m_registerRec.CPURev_High;
			}
		}

		public FieldRec[] SubFields
		{
			get 
			{
				return m_registerRec.SubFields;
			}
		}


	}

	/// <summary>
	/// A Compound <see cref="Register"/> that takes the union of the subfields of 
	/// other named registers.
	/// </summary>
	[Serializable()] 
	public class CompoundRegisterData : RegisterData
	{
		/// <summary>
		/// The six register names are copied from the compound record once and exposed unchanged
		/// through Register1 to Register6.
		/// </summary>
		protected string m_register1;
		protected string m_register2;
		protected string m_register3;
		protected string m_register4;
		protected string m_register5;
		protected string m_register6;
		/// <summary>
		/// Copied from the record and exposed through MiscFunction with no interpretation in this
		/// class.
		/// </summary>
		protected int       m_miscFunction;

		public CompoundRegisterData(CompoundRegisterRec compoundRegisterRec) :
			base (compoundRegisterRec)
		{
			m_miscFunction = compoundRegisterRec.MiscFunction;
			m_register1 = compoundRegisterRec.Register1;
			m_register2 = compoundRegisterRec.Register2;
			m_register3 = compoundRegisterRec.Register3;
			m_register4 = compoundRegisterRec.Register4;
			m_register5 = compoundRegisterRec.Register5;
			m_register6 = compoundRegisterRec.Register6;
		}

		public string Register1 
		{
			get 
			{
				return m_register1; 
			}
		}
		public string Register2 
		{
			get 
			{
				return m_register2; 
			}
		}
		public string Register3 
		{
			get 
			{
				return m_register3; 
			}
		}
		public string Register4 
		{
			get 
			{
				return m_register4; 
			}
		}
		public string Register5 
		{
			get 
			{
				return m_register5; 
			}
		}
		public string Register6 
		{
			get 
			{
				return m_register6; 
			}
		}

		public int MiscFunction
		{
			get
			{
				return m_miscFunction;
			}
		}

	}

	/// <summary> 
	/// A Combination Register union and separates different subfields of 
	/// other named registers.
	/// </summary>
	[Serializable()]
	public class CombinationRegisterData : RegisterData
	{  
		protected string m_reg0;
		protected string m_reg1;
		protected string m_reg2;
		protected string m_reg3;


		/// <summary>
		/// The base constructor runs first, so a record with bad enum codes throws before any of
		/// these names are copied.
		/// </summary>
		public CombinationRegisterData(CombinationRegisterRec combinationRegisterRec) : 
			base(combinationRegisterRec)
		{
			m_reg0 = combinationRegisterRec.Reg0;
			m_reg1 = combinationRegisterRec.Reg1;
			m_reg2 = combinationRegisterRec.Reg2;
			m_reg3 = combinationRegisterRec.Reg3;
		}


		public string RegUniID0 
		{
			get 
			{
				return m_reg0; 
			}
		}
		
		public string RegUniID1 
		{
			get 
			{
				return m_reg1; 
			}
		}
		public string RegUniID2 
		{
			get 
			{
				return m_reg2; 
			}
		}
		public string RegUniID3 
		{
			get 
			{
				return m_reg3; 
			}
		}
	}
}
