using System;
using System.IO;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions;
using System.Collections;

namespace LANLETRA.HDT.HDTLib.Memory
{
	/// <summary>
	/// This is a generic class for the GUI that will be used in the viewer, disassembler, translation, etc.
	/// </summary>
	public abstract class MemoryGUIController : IDisposable
	{
		#region Constants/Private Members/Constructors
		public const string DOT_CHAR_STR = ".";

		protected LANLETRA.HDT.Functions.PCB.Core m_core;
		protected MemoryAccess m_memObj2;
		protected ADDRESS_TYPE m_addrType;
		protected bool m_autoPhysType;
		protected DataDisplayType m_displaySize;
		
		protected string m_addrMask;
		protected string m_segMask;
		protected string m_physAddrMask;
		protected bool m_checkOpMode;

		/// <summary>
		/// Constructor
		/// </summary>
		public MemoryGUIController()
		{
			m_checkOpMode = false;
			// Starts with an empty access object so that MemNumBytes, ErrorMessage and the other
			// getters have an object to read before the first read, load or fill.
			m_memObj2 = new MemoryAccess();
		}
		#endregion

		public bool CheckOpMode
		{
			set { m_checkOpMode = value; }
		}

		/// <summary>
		/// Only looks up the core. Unlike SetNodeCore, it leaves m_core unchanged.
		/// </summary>
		public Core GetCore(int nNode, int nCore)
		{
			return Platform.Current[nNode, nCore];
		}
		
		#region Properties
		/// <summary>
		/// Gets / Sets the core
		/// </summary>
		public Core core
		{
			get
			{
				return m_core;
			}

			set
			{
				m_core = value;
			}
		}

		/// <summary>
		/// gets / sets the bit mode
		/// </summary>
		public DataDisplayType DisplaySize
		{
			get
			{
				return m_displaySize;
			}

			set
			{
				m_displaySize = value;
			}
		}

		/// <summary>
		/// Minimum width of the code bytes
		/// </summary>
		public int MinCodeBytesWidth
		{
			get
			{
				return 16;
			}
		}

		/// <summary>
		/// gets the number of bytes read
		/// </summary>
		public uint MemNumBytes
		{
			get
			{
				return (uint)m_memObj2.DataCount;
			}
		}

		/// <summary>
		/// gets the error message
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				return m_memObj2.ErrorMessage;
			}
		}

		#endregion

		/// <summary>
		/// Reads the target and updates all the class's members 
		/// </summary>
		/// <param name="memoryInputs">Memory inputs for reading the target</param>
		public bool ReadTarget(MemoryInputs memoryInputs)
		{
			// Every read, write, load or fill replaces m_memObj2, so all getters reflect only the
			// most recent operation and the earlier data is dropped.
			m_memObj2 = MemoryController.Read(memoryInputs);

			// Only a warning code of OK counts as success. On any other warning this returns
			// false, but m_memObj2 has still been replaced by the new result.
			return m_memObj2.WarningCode == MEM_WARNING_CODE.ACCESS_OK;
		}

		/// <summary>
		/// Reads the target and updates all the class's members
		/// </summary>
		/// <param name="memoryInputs">Memory inputs for reading the target</param>
		/// <param name="fs">File for saving the read data</param>
		public bool ReadTarget(MemoryInputs memoryInputs, FileStream fs)
		{
			// The result replaces the previous data here as well, even when the read also goes to
			// the file.
			m_memObj2 = MemoryController.Read(memoryInputs, fs);

			return m_memObj2.WarningCode == MEM_WARNING_CODE.ACCESS_OK;
		}

		/// <summary>
		/// Writes the target and updates all the class's members 
		/// </summary>
		/// <param name="memoryInputs">Memory inputs for writing the target</param>
		/// <param name="fs">File holding the data to write</param>
		public bool WriteTarget(MemoryInputs memoryInputs, FileStream fs)
		{
			// After a write, the getters report the write's result rather than the last read.
			m_memObj2 = MemoryController.Write(memoryInputs, fs);
			return m_memObj2.WarningCode == MEM_WARNING_CODE.ACCESS_OK;
		}

		/// <summary>
		/// Save the binary data from the last read to the specified file
		/// </summary>
		/// <param name="fs">File to save the data to</param>
		public void SaveBinaryData(FileStream fs)
		{
			MemoryController.SaveBinaryFile(m_memObj2, fs);
		}

		/// <summary>
		/// Loads the file and populates the memory class.
		/// </summary>
		/// <param name="inputs">Memory inputs for reading the target</param>
		/// <param name="fs">File to read from</param>
		public void LoadBinaryData(MemoryInputs inputs, FileStream fs)
		{
			m_memObj2 = MemoryController.LoadBinaryFile(inputs, fs);
		}

		/// <summary>
		/// Save the binary data from the last read as a file.
		/// </summary>
		/// <param name="stream">Writer to save the text to</param>
		/// <param name="numOfCols">Number of columns</param>
		/// <param name="bitsPerCol">Bits per column</param>
		public void SaveToText(StreamWriter stream, int numOfCols, int bitsPerCol)
		{
			MemoryController.SaveToText(m_memObj2, stream, numOfCols, bitsPerCol);
		}

		/// <summary>
		/// Gets the PA address for this row ot the grid
		/// </summary>
		/// <param name="offset">Offset into the read memory</param>
		public string GetPhysAddrStr(int offset)
		{
			// Formats the address as eight upper-case hex digits with zero padding, so 0x1F0
			// becomes "000001F0".
			return m_memObj2.GetPhysicalAddress((uint)offset).ToString("X8");
		}

		/// <summary>
		/// Gets the current address as a string
		/// </summary>
		/// <param name="offset">Offset into the read memory</param>
		public string GetAddrStr(int offset)
		{
			// The op-mode flag is false unless set through CheckOpMode.
			return m_memObj2.GetAddressString(offset, m_checkOpMode);
		}
		
		
		/// <summary>
		/// Gets an array of the bytes from the read memory.
		/// </summary>
		public byte[] GetMemData()
		{
			return m_memObj2.GetMemBytes();
		}

		/// <summary>
		/// Gets an array of the bytes from the read memory.
		/// </summary>
		public byte[] GetMemData(int offset, int numOfBytes)
		{
			return m_memObj2.GetMemBytes(offset, numOfBytes);
		}

		public ArrayList GetDisplayBytes(int offset, int numOfBytes)
		{
			ArrayList list = new ArrayList();

			for (int loop = 0; loop < numOfBytes; loop++)
			{
				// Adds one entry per byte at offset, offset+1, and so on. The list is empty when
				// numOfBytes is zero or negative.
				list.Add(new MemoryDisplayByte(m_memObj2, (uint)(offset + loop)));
			}// for each column

			return list;
		}

		/// <summary>
		/// Fill the memory of the class
		/// </summary>
		/// <param name="inputs">Memory inputs for reading the target</param>
		/// <param name="strValue">fill value</param>
		public void FillResetMemory(MemoryInputs inputs, string strValue)
		{
			byte[] bytes = HDTUtilities.ConvertStringToByteArray(strValue);
			// Builds the memory from the inputs and the fill bytes without reading the target. The
			// previous contents are discarded.
			m_memObj2 = new MemoryAccess(inputs, bytes);

		}

		/// <summary>
		/// Gets the info about the page
		/// </summary>
		/// <param name="offset">Offset into the read memory</param>
		public string GetAddrPageInfo(uint offset)
		{
			return m_memObj2.GetAddressDescription((ulong)offset);
		}

		#region Save PERL Code
		/// <summary>
		/// Save perl code for refreshing the rows.
		/// </summary>
		/// <param name="sw">Writer to save the code to</param>
		public void SavePerlCodeRefresh(StreamWriter sw)
		{
			sw.WriteLine(m_memObj2.GetPerlCodeRefresh());
		}

		/// <summary>
		/// Save perl code for writing the changes.
		/// </summary>
		/// <param name="sw">Writer to save the code to</param>
		public void SavePerlCodeWriteChanges(StreamWriter sw)
		{
			sw.WriteLine(m_memObj2.GetPerlCodeWriteChanges());
		}
		#endregion

		/// <summary>
		/// Sets the LANLETRA core for this class to use.
		/// </summary>
		/// <param name="nNode">Node number</param>
		/// <param name="nCore">Core number</param>
		public virtual void SetNodeCore(int nNode, int nCore)
		{
			// Virtual so that derived controllers can react when the core changes.
			m_core = Platform.Current[nNode, nCore];
		}

		/// <summary>
		/// Writes the changes.
		/// </summary>
		public bool WriteChangesToTarget()
		{
			return this.m_memObj2.WriteTarget() == MEM_WARNING_CODE.ACCESS_OK;
		}

		#region IDisposable Members

		public virtual void Dispose()
		{

		}

		#endregion
	}
}
