/*
 * Wraps a native symbol-engine DLL through P/Invoke around one handle that every call shares. The
 * constructor creates the handle, Initialize loads one PDB for a module's base address and size,
 * and then FindPdbFullPath and GetSymbolFromAddress query it. Close destroys the handle, so it
 * belongs after all other calls.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace LANLETRA.HDT.Functions.WinSymbols 
{
	/// <summary>
	/// WinSymbolEngine
	/// Wrapper for the C++ Windows Debug Help Library interface "HDTWinSymEng"
	/// </summary>
	public class WinSymbolEngine 
	{
		////////////////////////////////////////////////////////////
		// Interop prototypes

		[DllImport ("HDTWinSymEng.dll")]
		private static extern IntPtr SymEng_Create();

		[DllImport ("HDTWinSymEng.dll")]
		private static extern void SymEng_Destroy(IntPtr symEngHandle);

		[DllImport ("HDTWinSymEng.dll")]

		private static extern bool SymEng_InitializeForPDBFile(IntPtr symEngHandle, string pdbFilePath, UInt64 modBase, uint modSize, bool lineInfo, string searchPath);

		[DllImport ("HDTWinSymEng.dll")]
		private static extern void SymEng_Cleanup(IntPtr symEngHandle);

		[DllImport ("HDTWinSymEng.dll")]
		private static extern bool SymEng_FindPdbFullPath(IntPtr symEngHandle, string pdbFileName, StringBuilder fullNamePath, uint pathSize, string searchPath);


		/// <summary>
		/// Sequential ANSI layout lets the native side fill this struct through a ref parameter;
		/// Name is a fixed 260-character inline buffer, so the marshalled string holds at most 259
		/// characters.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		private struct SESYMBOL
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string Name;
			public uint SymbolRVA;
			public uint SymbolDisplacement;
		}

		[DllImport ("HDTWinSymEng.dll")]
		private static extern bool SymEng_GetSymbolFromAddress(IntPtr symEngHandle, uint addressRVA, ref SESYMBOL symbol);

		[DllImport ("HDTWinSymEng.dll")]
		private static extern int SymEng_GetMaxPath();

		private IntPtr m_symEngHandle = IntPtr.Zero;
		
		////////////////////////////////////////////////////////////

		/// \brief Constructor
		public WinSymbolEngine() 
		{
			m_symEngHandle = SymEng_Create();
		}

		/// \brief Cleanup and exit the HDT Symbol Manager.
		public void Close()
		{
			SymEng_Destroy(m_symEngHandle);
			// The field is reset to IntPtr.Zero so the destroyed handle is not kept.
			m_symEngHandle = IntPtr.Zero;
		}

		public Boolean Initialize(string pdbFilePath, UInt64 modBase, uint modSize)
		{
			// The engine is cleaned up before each load, so one instance can be pointed at another
			// module; line info is off and no search path is passed.
			SymEng_Cleanup(m_symEngHandle);
			return SymEng_InitializeForPDBFile(m_symEngHandle, pdbFilePath, modBase, modSize, false, null);
		}
		
		public string FindPdbFullPath(string pdbFileName, string searchPath)
		{		
			// The buffer is sized from the native maximum path, and its capacity is passed so the
			// native call knows the limit; a failed search yields "" rather than null.
			StringBuilder sb = new StringBuilder(SymEng_GetMaxPath());
			if (SymEng_FindPdbFullPath(m_symEngHandle, pdbFileName, sb, (uint) sb.Capacity, searchPath))
			{
				return sb.ToString();
			}
				return "";
		}
		
		public class SYMBOL
		{
			private string m_name;
			private uint m_addrRVA;
			private uint m_displacement;

			public SYMBOL(string name, uint addrRVA, uint displacement)
			{
				m_name = name;
				m_addrRVA = addrRVA;
				m_displacement = displacement;
			}

			public string Name { get { return m_name; } }
			public uint AddrRVA { get { return m_addrRVA; } }
			public uint Displacement { get { return m_displacement; } }

			public string SymbolString(string pdbFileName)
			{
				// For example, file "mod.pdb", name "Foo" and displacement 26 give
				// "mod.pdb!Foo+0x1A"; displacement 0 gives "mod.pdb!Foo".
				string symStr = pdbFileName + "!" + m_name;
				if (m_displacement > 0)
				{
					symStr += "+" + string.Format("0x{0:X}", m_displacement);
				}
				return symStr;
			}
		}

		public SYMBOL GetSymbolFromAddress(uint addressRVA)
		{
			// Stays null when the native lookup fails, so callers must check the result.
			SYMBOL symbol = null;
			SESYMBOL ses = new SESYMBOL();
			if (SymEng_GetSymbolFromAddress(m_symEngHandle, addressRVA, ref ses))
			{
				symbol = new SYMBOL(ses.Name, ses.SymbolRVA, ses.SymbolDisplacement);
			}
			return symbol;
		}
    }
}
