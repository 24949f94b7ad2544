namespace LANLETRA.HDT.Functions.WinSymbols 
{
	/// <summary>
	/// Class ModuleInfo
	/// Holds information on Symbol files (PDB) and their load address
	/// </summary>
	public class ModuleInfo
	{
		private ulong m_baseAddr;
		private uint m_modSize;
		private string m_pdbFileName;
		private string m_pdbFileFullPath;
		
		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="baseAddr">Module base address</param>
		/// <param name="modSize">Module size</param>
		/// <param name="pdbFileName">Symbol (.PDB) file name</param>
		public ModuleInfo(ulong baseAddr, uint modSize, string pdbFileName)
		{
			m_baseAddr = baseAddr;
			m_modSize = modSize;
			m_pdbFileName = pdbFileName;
			// Empty until a caller sets it, meaning the full path is not yet resolved.
			m_pdbFileFullPath = "";
		}

		public ulong BaseAddress { get { return m_baseAddr; } }
		/// <summary>
		/// End is exclusive: base 0x10000 with size 0x2000 gives 0x12000, the first byte past the
		/// module.
		/// </summary>
		public ulong EndAddress { get { return m_baseAddr + m_modSize; } }
		public uint ModuleSize { get { return m_modSize; } }
		public string PdbFileName { get { return m_pdbFileName; } }
		public string PdbFileFullPath
		{
			get { return m_pdbFileFullPath; }
			set { m_pdbFileFullPath = value; }
		}
	}
}
