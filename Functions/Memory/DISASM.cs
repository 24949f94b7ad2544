/*
 * Wraps a native disassembler library behind an object that owns one native handle: the
 * constructor creates it, Close destroys it and zeroes the field, and every other public method
 * passes it to the matching DllImport entry point. Disassemble or Decode feeds instruction bytes
 * to the native side, and the query methods then read back parts of that result, such as length,
 * opcode, ModRM and SIB fields, operands, displacement and immediate. Int results from the library
 * become bool by testing for nonzero, register ids are mapped through a fixed string table, and
 * operand-size codes are turned into bit widths.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.Functions.Memory
{
    public class DISASM
    {
        /// <summary>
        /// Native instance pointer, set by the constructor and reset to zero by Close.
        /// </summary>
        nint  disHandle = IntPtr.Zero;

		/// <summary>
		/// The private externs share names with the public wrappers but take the handle as an extra
		/// first parameter, so overload resolution sends each wrapper's call here.
		/// </summary>
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_Create")] 
		private static extern nint Create();
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_Destroy")] 
		private static extern void Destroy(nint disHandle);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_Disassemble")] 
		private static extern void Disassemble(nint disHandle, byte[] inst_buf, ulong rip, StringBuilder mnemonics);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_IsLongopcode")] 
		private static extern int IsLongopcode(nint disHandle);
	
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetLength")] 
		private static extern int GetLength(nint disHandle);
	
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetOpcode")] 
		private static extern byte GetOpcode(nint disHandle);
	
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetModrmReg")] 
		private static extern byte GetModrmReg(nint disHandle);
	
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetDisplacement")] 
		private static extern UInt64 GetDisplacement(nint disHandle);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_ClearRex32Mode")] 
		private static extern void ClearRex32Mode(nint disHandle);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_SetLongMode")] 
		private static extern void SetLongMode(nint disHandle,int longmode);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_SetDbit")] 
		private static extern void SetDbit(nint disHandle,int dbit);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_SetMnemonicBuffer")] 
		private static extern void SetMnemonicBuffer(nint disHandle,String mnemonic);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_Decode")] 
		private static extern void Decode(nint disHandle, byte[] inst_buf);
				
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_HasModrm")] 
		private static extern int HasModrm(nint disHandle);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_HasSib")] 
		private static extern int HasSib(nint disHandle);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_HasBase")] 
		private static extern int HasBase(nint disHandle);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_HasIndex")] 
		private static extern int HasIndex(nint disHandle);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_HasScale")] 
		private static extern int HasScale(nint disHandle);
        
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetSibBase")] 
		private static extern byte GetSibBase(nint disHandle);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetSibIndex")] 
		private static extern byte GetSibIndex(nint disHandle);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetSibScale")] 
		private static extern byte GetSibScale(nint disHandle);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetRegister")] 
		private static extern int GetRegister(nint disHandle, int operand);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetBaseRegister")] 
		private static extern int GetBaseRegister(nint disHandle);

		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetIndexRegister")] 
		private static extern int GetIndexRegister(nint disHandle);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetOperandType")] 
		private static extern int GetOperandType(nint disHandle, int operand);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetNumOperands")] 
		private static extern int GetNumOperands(nint disHandle);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetOperandSize")] 
		private static extern int GetOperandSize(nint disHandle, int operand);
		
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_GetImmediate")] 
		private static extern UInt64 GetImmediate(nint disHandle);
	
		/// <summary>
		/// Unlike the int-returning Has entry points, this one returns bool through the default
		/// P/Invoke bool marshalling, so its wrapper needs no nonzero test.
		/// </summary>
		[DllImport("HDTDisASM.dll", EntryPoint = "DISASM_HasDisplacement")] 
		private static extern bool HasDisplacement(nint disHandle);
	   
        public DISASM()
        {
			disHandle = Create();
        }
        
        public void Close()
        {
			Destroy(disHandle);
			disHandle = IntPtr.Zero;
        }
        
		public string Disassemble(byte[] inst_buf,UInt64 rip)
		{
			// A StringBuilder is marshalled as a writable character buffer sized by its capacity,
			// 2048 here, which the native call fills with the mnemonic text.
			StringBuilder sb = new StringBuilder(2048);
			Disassemble(disHandle,inst_buf,rip,sb);
			return sb.ToString();
		}
        
        public bool IsLongopcode()
        {
			// The native side returns an int, and any nonzero value is treated as true.
			return (IsLongopcode(disHandle) == 0 ? false : true);
        }
        
        public int GetLength()
        {
			return GetLength(disHandle);
        }
        
        public byte GetOpcode()
        {
			return GetOpcode(disHandle);
        }
        
        public byte GetModrmReg()
        {
			return GetModrmReg(disHandle);
        }
        
        /// <summary>
        /// The result tells whether the decoded instruction has a displacement. disp is set to 0
        /// first, so the caller never sees its own earlier value when there is none, and the native
        /// displacement is read only after HasDisplacement reports true.
        /// </summary>
        public bool GetDisplacement(ref UInt64 disp)
        {
			disp = 0;
			if (HasDisplacement(disHandle))
			{
				disp = GetDisplacement(disHandle);
				return true;
			}
			return false;
        }
        
        public void ClearRex32Mode()
        {
			ClearRex32Mode(disHandle);
        }
        
        public void SetLongMode(bool longmode)
        {
			// The bool is passed to the native int parameter as 1 or 0, and SetDbit does the same.
			SetLongMode(disHandle,(longmode ? 1 : 0));
        }
        
        public void SetDbit(bool dbit)
        {
			SetDbit(disHandle,(dbit ? 1 : 0));
        }
        
        public void SetMnemonicBuffer(string mnemonic)
        {
			SetMnemonicBuffer(disHandle,mnemonic);
        }
				
        /// <summary>
        /// Takes no rip and returns no text, so its result is seen only through the query methods.
        /// </summary>
        public void Decode(byte[] inst_buf)
        {
			Decode(disHandle,inst_buf);
        }
        
		/// <summary>
		/// Uses the same nonzero-to-true conversion as IsLongopcode, as do HasSib, HasBase,
		/// HasScale and HasIndex.
		/// </summary>
		public bool HasModrm()
        {
			return (HasModrm(disHandle) == 0 ? false : true);
        }
        
        public bool HasSib()
        {
			return (HasSib(disHandle) == 0 ? false : true);
        }
        
        public bool HasBase()
        {
			return (HasBase(disHandle) == 0 ? false : true);
        }
        
        public bool HasScale()
        {
			return (HasScale(disHandle) == 0 ? false : true);
        }
        
		public bool HasIndex()
        {
			return (HasIndex(disHandle) == 0 ? false : true);
        }
        
        public byte GetSibBase()
        {
			return GetSibBase(disHandle);
        }
        
        public byte GetSibScale()
        {
			return GetSibScale(disHandle);
        }
        
		public byte GetSibIndex()
        {
			return GetSibIndex(disHandle);
        }
        
        public string GetRegister(int operand)
        {
			int regID = GetRegister(disHandle,operand);
			// The native register id indexes m_RegIds. Ids below 0 or from 16 up, past its sixteen
			// entries, give an empty string instead of throwing. For example, id 3 returns the
			// fourth entry and id 16 returns "".
			if ((regID < 0) || (regID >= m_RegIds.Length))
			{
			    return "";
			}
			return m_RegIds[regID];
        }
        
        public string GetBaseRegister()
        {
			int regID = GetBaseRegister(disHandle);
			// Uses the same bounds check and table lookup as GetRegister, here for the base
			// register.
			if ((regID < 0) || (regID >= m_RegIds.Length))
			{
			    return "";
			}
			return m_RegIds[regID];
        }

		public string GetIndexRegister()
        {
			int regID = GetIndexRegister(disHandle);
			// Uses the same bounds check and table lookup as GetRegister, here for the index
			// register.
			if ((regID < 0) || (regID >= m_RegIds.Length))
			{
			    return "";
			}
			return m_RegIds[regID];
        }
        
        public int GetOperandType(int operand)
        {
			return GetOperandType(disHandle,operand);
        }
        
        public int GetNumOperands()
        {
			return GetNumOperands(disHandle);
        }
        
        public int GetOperandSize(int operand)
        {
			int operandSizeEncoding = GetOperandSize(disHandle,operand);
            // Converts native size code c to 2^(c+3): 0 gives 8, 1 gives 16, 2 gives 32 and 3
            // gives 64. A negative code gives a fraction that the int cast truncates, so -3 gives
            // 1 and -4 gives 0.
            return (int) Math.Pow(2, operandSizeEncoding + 3);
        }
        
        public UInt64 GetImmediate()
        {
			return GetImmediate(disHandle);
        }

		/// <summary>
		/// Position in this array is the only link between a native register id and its string, so
		/// entries must stay in this order and count, because the lookups bound-check against its
		/// length.
		/// </summary>
		private string[] m_RegIds = {"10000000000", "10000000001", "10000000002",
										"10000000003", "10000000004", "10000000005",
										"10000000006", "10000000007", "1000000000B", 
										"1000000000C", "1000000000D", "1000000000E", 
										"1000000000F", "10000000010", "10000000011",
										"10000000012"};
    }
}
