using System;
using System.IO;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.HDTLib.SmartProgressBar;

namespace LANLETRA.HDT.HDTLib.Memory
{
	/// <summary>
	/// Controls reading, writing, saving and loading of target memory.
	/// </summary>
	public class MemoryController
	{

		#region Constants

		private const int SPBReadWorkIncrement = 0x1000;
		private const int SPBWriteWorkIncrement = 0x300;

		#endregion

		#region Class Data

		/// <summary>
		/// This is static, so the setting applies to every MemoryController operation in the
		/// process.
		/// </summary>
		private static bool m_useSPB = false;
		private const uint SPB_THRESHOLD = 0x2000;
		private LANLETRA.HDT.Functions.Memory.MemoryAccess m_memObj;
        private LANLETRA.HDT.Functions.Memory.CODE_SIZE m_codeSize;
		private FileStream m_stream = null;
		private int m_numOfCols;
		private int m_bytesPerCol;
		private StreamWriter m_textStream;

		#endregion

		#region Methods

		/// <summary>
		/// MemoryController constructor
		/// </summary>
		private MemoryController()
		{
			this.m_memObj = null;
			this.m_stream = null;
		}

		/// <summary>
		/// Set flag whether or not to use Smart Progress Bar (SPB)
		/// </summary>
		public static bool UseSPB
		{
			set
			{
				m_useSPB = value;
			}
		}

		/// <summary>
		/// Read memory from target machine.
		/// </summary>
		/// <param name="memoryInputs">All the inputs needed to read memory</param>
		/// <returns>
		/// Memory read from the target machine.
		/// </returns>
		public static LANLETRA.HDT.Functions.Memory.MemoryAccess Read(LANLETRA.HDT.Functions.Memory.MemoryInputs memoryInputs)
		{
			MemoryController memCont = new MemoryController();
			return (memCont.ReadTarget(memoryInputs));
		}

		/// <summary>
		/// Read memory from target machine and save to a file.
		/// </summary>
		/// <param name="memoryInputs">All the inputs needed to read memory</param>
		/// <param name="fs">File stream to write data to</param>
		/// <returns>
		/// Memory read from the target machine.
		/// </returns>
		public static LANLETRA.HDT.Functions.Memory.MemoryAccess Read(LANLETRA.HDT.Functions.Memory.MemoryInputs memoryInputs, FileStream fs)
		{
			MemoryController memCont = new MemoryController();
			return (memCont.ReadTarget(memoryInputs, fs));
		}

		/// <summary>
		/// Write to memory on target machine from a file.
		/// </summary>
		/// <param name="memoryInputs">All the inputs needed to write memory</param>
		/// <param name="fs">File stream to read data from</param>
		/// <returns>
		/// Memory written to the target machine.
		/// </returns>
		public static LANLETRA.HDT.Functions.Memory.MemoryAccess Write(LANLETRA.HDT.Functions.Memory.MemoryInputs memoryInputs, FileStream fs)
		{
			MemoryController memCont = new MemoryController();
			return (memCont.WriteTarget(memoryInputs, fs));
		}

		/// <summary>
		/// Save memory to a binary file.
		/// </summary>
		/// <param name="memObj">class which holds the memory information</param>
		/// <param name="fs">File Stream object to write data to</param>
		public static void SaveBinaryFile(LANLETRA.HDT.Functions.Memory.MemoryAccess memObj, FileStream fs)
		{
			MemoryController memCont = new MemoryController();
			memCont.SaveBinaryData(memObj, fs);
		}
        
		/// <summary>
		/// Read memory from a binary file
		/// </summary>
		/// <param name="memoryInputs">All the inputs needed to read memory</param>
		/// <param name="fs">File stream to read data from</param>
		/// <returns>The memory loaded from the file.</returns>
		public static LANLETRA.HDT.Functions.Memory.MemoryAccess LoadBinaryFile(LANLETRA.HDT.Functions.Memory.MemoryInputs memoryInputs, FileStream fs)
		{
			MemoryController memCont = new MemoryController();
			return (memCont.LoadBinaryData(memoryInputs, fs));
		}
        
		/// <summary>
		/// Read and disassemble memory from a binary file
		/// </summary>
		/// <param name="memoryInputs">All the inputs needed to read memory</param>
		/// <param name="fs">File stream to read data from</param>
		/// <returns>The disassembled memory loaded from the file.</returns>
		public static LANLETRA.HDT.Functions.Memory.MemoryDisasm LoadAndDisassmbleBinaryFile(LANLETRA.HDT.Functions.Memory.MemoryInputs memoryInputs, FileStream fs)
		{
			MemoryController memCont = new MemoryController();
			return (memCont.LoadDisassembleData(memoryInputs, fs));
		}

		/// <summary>
		/// Write memory to a text file
		/// </summary>
		/// <param name="memObj">The memory to write to the text file.</param>
		/// <param name="stream">StreamWriter to write the text file to.</param>
		/// <param name="numOfCols">The number of columns per row.</param>
		/// <param name="bitsPerCol">The number bits per column.</param>
		public static void SaveToText(LANLETRA.HDT.Functions.Memory.MemoryAccess memObj, StreamWriter stream, int numOfCols, int bitsPerCol)
		{
			MemoryController memCont = new MemoryController();
			memCont.SaveToTextFile(memObj, stream, numOfCols, bitsPerCol);
		}

		/// <summary>
		/// Read and disassemble memory from target machine.
		/// </summary>
		/// <param name="inputs">The inputs needed to read and disassemble memory</param>
		/// <returns></returns>
		public static LANLETRA.HDT.Functions.Memory.MemoryDisasm ReadAndDisassemble(LANLETRA.HDT.Functions.Memory.MemoryInputs inputs)
		{
			MemoryController memCont = new MemoryController();
			// The code size comes from the core's current operating mode. It has to be set before
			// the read, because ReadDelegate reads m_codeSize for every chunk.
			memCont.m_codeSize = inputs.Core.OpMode.CodeSize; // set the code size using the HI values for the core
			return (memCont.ReadTargetAndDisassemble(inputs));
		}

		/// <summary>
		/// Read and disassemble memory from target machine.
		/// </summary>
		/// <param name="inputs">The inputs needed to read and disassemble memory</param>
		/// <returns></returns>
		public static LANLETRA.HDT.Functions.Memory.MemoryDisasm ReadAndDisassemble(LANLETRA.HDT.Functions.Memory.MemoryInputs inputs, WinSymbolSupportInfo symbolInfo)
		{
			MemoryController memCont = new MemoryController();
			memCont.m_codeSize = inputs.Core.OpMode.CodeSize; // set the code size using the HI values for the core
			return (memCont.ReadTargetAndDisassemble(inputs, symbolInfo));
		}

		/// <summary>
		/// Read and disassemble memory from target machine.
		/// </summary>
		/// <param name="inputs">The inputs needed to read and disassemble memory</param>
		/// <returns></returns>
		public static LANLETRA.HDT.Functions.Memory.MemoryDisasm ReadAndDisassemble(LANLETRA.HDT.Functions.Memory.MemoryInputs inputs, CODE_SIZE codeSize)
		{
			MemoryController memCont = new MemoryController();
			memCont.m_codeSize = codeSize;
			return (memCont.ReadTargetAndDisassemble(inputs));
		}
		#endregion

		#region Helper Functions

		/// <summary>
		/// Read memory from target machine.
		/// </summary>
		/// <param name="memoryInputs">All the inputs needed to read memory</param>
		/// <returns>
		/// Memory read from the target machine.
		/// </returns>
		private LANLETRA.HDT.Functions.Memory.MemoryAccess ReadTarget(LANLETRA.HDT.Functions.Memory.MemoryInputs memoryInputs)
		{

			m_memObj = new LANLETRA.HDT.Functions.Memory.MemoryAccess(memoryInputs);
			// Progress is only shown when it is turned on and the transfer is at least
			// SPB_THRESHOLD (0x2000) bytes. Anything smaller is read in one call.
			if (!m_useSPB || memoryInputs.NumBytes < SPB_THRESHOLD)
			{
				this.m_memObj.ReadTarget(memoryInputs.NumBytes);
				return this.m_memObj;
			}

			// This must be cleared before starting, because ReadDelegate writes each chunk to
			// m_stream whenever it is not null.
			this.m_stream = null;	// Indicates not to write to stream
			SmartProgressController spc = new SmartProgressController((int)memoryInputs.NumBytes, SPBReadWorkIncrement, new WorkDelegate(ReadDelegate), null);
			spc.ProgressTitle = "Dumping Memory";
			spc.StartProgress();
			return this.m_memObj;
		}

		/// <summary>
		/// Read memory from target machine.
		/// </summary>
		/// <param name="e">Progress event arguments about what part of memory to read.</param>
		private void ReadDelegate(ProgressEventArgs e)
		{
			// OverallCompletedWork is the byte offset where this chunk starts. Bytes read so far
			// are appended to m_memObj, so GetMemBytes at this offset returns the chunk that was
			// just read.
			int offset = e.OverallCompletedWork;
			int numBytes = e.WorkIncrement;
			// The last chunk is cut to the remaining bytes. For example, 0x2800 bytes in 0x1000
			// steps gives 0x1000, 0x1000, then 0x800.
			if (e.WorkIncrement > e.RemainingWork)
			{
				numBytes = e.RemainingWork;
			}

			// The same delegate serves the disassembling reads. m_codeSize must be set before
			// progress starts, as the public ReadAndDisassemble methods do.
			if (this.m_memObj is MemoryDisasm)
			{
				((MemoryDisasm)this.m_memObj).ReadAndDisassemble((uint)numBytes, this.m_codeSize);
			}
			else 
			{
				this.m_memObj.ReadTarget((uint)numBytes);
			}

			if (this.m_stream != null)
			{
				this.m_stream.Write(this.m_memObj.GetMemBytes(offset, numBytes), 0, numBytes);			
			}
		}

		/// <summary>
		/// Read memory from target machine and save to a file.
		/// </summary>
		/// <param name="memoryInputs">All the inputs needed to read memory</param>
		/// <param name="fs">File stream to write data to</param>
		/// <returns>
		/// Memory read from the target machine.
		/// </returns>
		private LANLETRA.HDT.Functions.Memory.MemoryAccess ReadTarget(LANLETRA.HDT.Functions.Memory.MemoryInputs memoryInputs, FileStream fs)
		{
			m_memObj = new LANLETRA.HDT.Functions.Memory.MemoryAccess(memoryInputs);
			if (!m_useSPB || memoryInputs.NumBytes < SPB_THRESHOLD)
			{
				this.m_memObj.ReadTarget(memoryInputs.NumBytes);
				fs.Write(this.m_memObj.GetMemBytes(), 0, this.m_memObj.DataCount);
				return this.m_memObj;
			}

			this.m_stream = fs;	// Set the file stream to write to
			SmartProgressController spc = new SmartProgressController((int)memoryInputs.NumBytes, SPBReadWorkIncrement, new WorkDelegate(ReadDelegate), null);
			spc.ProgressTitle = "Dumping Memory";
			spc.StartProgress();
			return this.m_memObj;
		}

		private LANLETRA.HDT.Functions.Memory.MemoryDisasm ReadTargetAndDisassemble(LANLETRA.HDT.Functions.Memory.MemoryInputs memoryInputs, WinSymbolSupportInfo symbolInfo)
		{
			this.m_memObj = new MemoryDisasm(memoryInputs, symbolInfo);
			if (!m_useSPB || memoryInputs.NumBytes < SPB_THRESHOLD)
			{
				((MemoryDisasm)this.m_memObj).ReadAndDisassemble(memoryInputs.NumBytes, this.m_codeSize);
				return (this.m_memObj as MemoryDisasm);
			}

			this.m_stream = null;	// Indicates not to write to stream
			SmartProgressController spc = new SmartProgressController((int)memoryInputs.NumBytes, SPBReadWorkIncrement, new WorkDelegate(ReadDelegate), null);
			spc.ProgressTitle = "Dumping Memory";
			spc.StartProgress();
			return (this.m_memObj as MemoryDisasm);
		}

		private LANLETRA.HDT.Functions.Memory.MemoryDisasm ReadTargetAndDisassemble(LANLETRA.HDT.Functions.Memory.MemoryInputs memoryInputs)
		{
			this.m_memObj = new MemoryDisasm(memoryInputs);
			if (!m_useSPB || memoryInputs.NumBytes < SPB_THRESHOLD)
			{
				((MemoryDisasm)this.m_memObj).ReadAndDisassemble(memoryInputs.NumBytes, this.m_codeSize);
				return (this.m_memObj as MemoryDisasm);
			}

			this.m_stream = null;	// Indicates not to write to stream
			SmartProgressController spc = new SmartProgressController((int)memoryInputs.NumBytes, SPBReadWorkIncrement, new WorkDelegate(ReadDelegate), null);
			spc.ProgressTitle = "Dumping Memory";
			spc.StartProgress();
			return (this.m_memObj as MemoryDisasm);
		}

		/// <summary>
		/// Write to memory on target machine from a file.
		/// </summary>
		/// <param name="memoryInputs">All the inputs needed to write memory</param>
		/// <param name="fs">File stream to read data from</param>
		/// <returns>
		/// Memory written to the target machine.
		/// </returns>
		private LANLETRA.HDT.Functions.Memory.MemoryAccess WriteTarget(LANLETRA.HDT.Functions.Memory.MemoryInputs memoryInputs, FileStream fs)
		{
			// The whole file length sets the byte count, so the file is written to the target
			// starting at its first byte. The cast to uint assumes the file is under 4 GB.
			memoryInputs.NumBytes = (uint)fs.Length;
			m_memObj = new LANLETRA.HDT.Functions.Memory.MemoryAccess(memoryInputs);
			if (!m_useSPB || memoryInputs.NumBytes < SPB_THRESHOLD)
			{
				byte[] data = new byte[memoryInputs.NumBytes];
				// NumBytes is reset to the count actually read, which can be less than the file
				// length.
				memoryInputs.NumBytes = (uint)fs.Read(data, 0, (int)memoryInputs.NumBytes);
				this.m_memObj.WriteTarget(data);
				return this.m_memObj;
			}
			this.m_stream = fs;	// Set the file stream to read from
			// Writes use a smaller step (0x300) than reads (0x1000), so the progress bar moves in
			// finer steps.
			SmartProgressController spc = new SmartProgressController((int)memoryInputs.NumBytes, SPBWriteWorkIncrement, new WorkDelegate(WriteFileDelegate), null);
			spc.ProgressTitle = "Writing Memory";
			spc.StartProgress();
			return this.m_memObj;
		}

		/// <summary>
		/// Write to memory on target machine from a file.
		/// </summary>
		/// <param name="e">Progress event arguments about what part of memory to write.</param>
		private void WriteFileDelegate(ProgressEventArgs e)
		{
			// WriteFileDelegate reads the stream in order from its current position. The stream
			// must be at the start of the data when progress begins.
			int numBytes = e.WorkIncrement;
			if (e.WorkIncrement > e.RemainingWork)
			{
				numBytes = e.RemainingWork;
			}

			byte[] data = new byte[numBytes];
			// The return value of Read is ignored, so a short read leaves zero bytes at the end of
			// this chunk, and those zeros are still written to the target.
			this.m_stream.Read(data, 0, numBytes);
			this.m_memObj.WriteTarget(data);

		}

		/// <summary>
		/// Save memory to a binary file.
		/// </summary>
		/// <param name="memObj">class which holds the memory information</param>
		/// <param name="fs">File Stream object to write data to</param>
		private void SaveBinaryData(LANLETRA.HDT.Functions.Memory.MemoryAccess memObj, FileStream fs)
		{
			this.m_memObj = memObj;
			if (!m_useSPB || this.m_memObj.DataCount < SPB_THRESHOLD)
			{
				// DataCount is used both as the step size and as the total, so the whole buffer is
				// written in one call.
				byte[] data = this.m_memObj.GetMemBytes(0, this.m_memObj.DataCount);
				fs.Write(data, 0, data.Length);
				fs.Flush();
				return;
			}

			this.m_stream = fs;
			SmartProgressController spc = new SmartProgressController(this.m_memObj.DataCount, SPBReadWorkIncrement, new WorkDelegate(SaveBinaryDelegate), null);
			spc.ProgressTitle = "Saving To File";
			spc.StartProgress();
		}

		/// <summary>
		/// Save memory to a binary file.
		/// </summary>
		/// <param name="e">Progress event arguments about what part of memory to write to file.</param>
		private void SaveBinaryDelegate(ProgressEventArgs e)
		{
			int offset = e.OverallCompletedWork;
			int numBytes = e.WorkIncrement;
			if (e.WorkIncrement > e.RemainingWork)
			{
				numBytes = e.RemainingWork;
			}

			byte[] data = this.m_memObj.GetMemBytes(offset, numBytes);
			this.m_stream.Write(data, 0, data.Length);
			// The stream is flushed after every chunk, so each completed step is already on disk.
			this.m_stream.Flush();
		}

		/// <summary>
		/// Read memory from a binary file
		/// </summary>
		/// <param name="inputs">All the inputs needed to read memory</param>
		/// <param name="fs">File stream to read data from</param>
		/// <returns>The memory loaded from the file.</returns>
		private LANLETRA.HDT.Functions.Memory.MemoryAccess LoadBinaryData(LANLETRA.HDT.Functions.Memory.MemoryInputs inputs, FileStream fs)
		{
			this.m_memObj = new MemoryAccess(inputs);
			// The cast to int limits files to int.MaxValue bytes.
			int numBytes = (int)fs.Length;
			if (!m_useSPB || numBytes < SPB_THRESHOLD)
			{
				byte[] data = new byte[numBytes];
				// The whole file is read in one call. The byte count returned by Read is ignored.
				fs.Read(data, 0, numBytes);
				m_memObj.AddMemBytes(data);
				return this.m_memObj;
			}

			this.m_stream = fs;
			SmartProgressController spc = new SmartProgressController(numBytes, SPBReadWorkIncrement, new WorkDelegate(LoadBinaryDelegate), null);
			spc.ProgressTitle = "Loading From File";
			spc.StartProgress();
			return this.m_memObj;
		}

		/// <summary>
		/// Read memory from a binary file
		/// </summary>
		/// <param name="e">Progress event arguments about what part of memory to read from file.</param>
		private void LoadBinaryDelegate(ProgressEventArgs e)
		{
			int numBytes = e.WorkIncrement;
			if (e.WorkIncrement > e.RemainingWork)
			{
				numBytes = e.RemainingWork;
			}

			byte[] data = new byte[numBytes];
			this.m_stream.Read(data, 0, numBytes);
			this.m_memObj.AddMemBytes(data);
		}

		/// <summary>
		/// Load and Disassemble memory from a binary file
		/// </summary>
		/// <param name="inputs">All the inputs needed to read memory</param>
		/// <param name="fs">File stream to read data from</param>
		/// <returns>The disassembled memory loaded from the file.</returns>
		private MemoryDisasm LoadDisassembleData(LANLETRA.HDT.Functions.Memory.MemoryInputs inputs, FileStream fs)
		{
			this.m_memObj = new MemoryDisasm(inputs);
			this.m_codeSize = inputs.Core.OpMode.CodeSize; // set the code size using the HI values for the core
			int numBytes = (int)fs.Length;
			if (!m_useSPB || numBytes < SPB_THRESHOLD)
			{
				byte[] data = new byte[numBytes];
				fs.Read(data, 0, numBytes);
				m_memObj.AddMemBytes(data);
				(this.m_memObj as MemoryDisasm).Disassemble(this.m_codeSize, 0);
				return (this.m_memObj as MemoryDisasm);
			}

			this.m_stream = fs;
			SmartProgressController spc = new SmartProgressController(numBytes, SPBReadWorkIncrement, new WorkDelegate(LoadDisassembleDelegate), null);
			spc.ProgressTitle = "Loading From File";
			spc.StartProgress();
			return (this.m_memObj as MemoryDisasm);
		}

		/// <summary>
		/// Load and Disassemble memory from a binary file
		/// </summary>
		/// <param name="e">Progress event arguments about what part of memory to read from file.</param>
		private void LoadDisassembleDelegate(ProgressEventArgs e)
		{
			int numBytes = e.WorkIncrement;
			if (e.WorkIncrement > e.RemainingWork)
			{
				numBytes = e.RemainingWork;
			}

			byte[] data = new byte[numBytes];
			this.m_stream.Read(data, 0, numBytes);
			this.m_memObj.AddMemBytes(data);
			(this.m_memObj as MemoryDisasm).Disassemble(this.m_codeSize, e.OverallCompletedWork);
		}

		/// <summary>
		/// Write memory to a text file
		/// </summary>
		/// <param name="memObj">The memory to write to the text file.</param>
		/// <param name="stream">StreamWriter to write the text file to.</param>
		/// <param name="numOfCols">The number of columns per row.</param>
		/// <param name="bitsPerCol">The number bits per column.</param>
		private void SaveToTextFile(LANLETRA.HDT.Functions.Memory.MemoryAccess memObj, StreamWriter stream, int numOfCols, int bitsPerCol)
		{
			this.m_memObj = memObj;
			this.m_textStream = stream;
			// The description line goes out before any data rows on both paths, so it always heads
			// the file.
			this.m_textStream.WriteLine(memObj.Description);
			this.m_numOfCols = numOfCols;
			// The column width is whole bytes. A bitsPerCol under 8 gives one byte per column.
			this.m_bytesPerCol = Math.Max(1, bitsPerCol / 8);
			if (!m_useSPB || memObj.DataCount < SPB_THRESHOLD)
			{
				// Small dumps skip the progress bar. They go through the same delegate as one step
				// covering all the data, so both paths produce the same text.
				ProgressEventArgs pea = new ProgressEventArgs(memObj.DataCount);
				pea.WorkIncrement = memObj.DataCount;
				this.SaveToTextDelegate(pea);
				return;
			}

			// Each progress step is 25 full rows, so every chunk begins on a row boundary and the
			// address on each line lines up with the data. For example, 4 columns of 4 bytes gives
			// 16 bytes per row and 400 bytes per step.
			SmartProgressController spc = new SmartProgressController(memObj.DataCount, this.m_bytesPerCol * this.m_numOfCols * 25, new WorkDelegate(SaveToTextDelegate), null);
			spc.ProgressTitle = "Saving to text file";
			spc.StartProgress();
		}

		/// <summary>
		/// Write memory to a text file.
		/// </summary> 
		/// <param name="e">Progress event arguments about what part of memory to write to a text file.</param>
		private void SaveToTextDelegate(ProgressEventArgs e)
		{
			int bytesPerRow = this.m_numOfCols * this.m_bytesPerCol;	// The number of bytes per row
			int offset = e.OverallCompletedWork;						// The offset to start from
			int numBytes = e.WorkIncrement;								// The number of bytes to get
			if (numBytes > e.RemainingWork)
			{
				numBytes = e.RemainingWork;
			}

			byte[] data = this.m_memObj.GetMemBytes(offset, numBytes);	// The array of bytes
			// Each pass writes one row: the address, then the hex columns, then the text part. The
			// first address is offset plus index, where offset is this chunk's start in the whole
			// memory.
			for (int index = 0; index < numBytes; index += bytesPerRow)
			{
				string strOut = this.m_memObj.GetAddressString(offset + index, true) + " ";
				for (int col = 0; col < this.m_numOfCols; col++)
				{
					string strCol = "";
					for (int byteIndex = 0; byteIndex < this.m_bytesPerCol; byteIndex++)
					{
						// Bytes within a column go in front of earlier ones, so a column prints
						// most significant byte first. For example, bytes 0x34 then 0x12 with 2
						// bytes per column print as "1234".
						int dataIndex = col * this.m_bytesPerCol + byteIndex + index;	// The index into the array
						if (dataIndex < data.Length)
						{
							strCol = data[dataIndex].ToString("X2") + strCol;
						}
						else	// Pad the last columns (if we have a partial row)
						{
							// Positions past the chunk print as "FF", so the last row always has
							// the full column count, even when the data ends partway through a
							// row.
							strCol = "FF" + strCol;
						}
					}
					strOut += strCol + " ";
				}
				for (int index2 = 0; index2 < bytesPerRow; index2++)
				{
					char ch = '.';
					try
					{
						// The text part reads a full row with no bounds check. On a partial last
						// row the index runs past the data, the catch below takes the exception,
						// and those positions show '.'.
						ch = Convert.ToChar(data[index + index2]);
						if (Char.IsControl(ch.ToString(), 0))
						{
							ch = '.';
						}
					}
					catch (Exception)
					{
						ch = '.';
					}
					strOut += ch;
				}
				this.m_textStream.WriteLine(strOut);
			}
		}

		#endregion
	}
}
