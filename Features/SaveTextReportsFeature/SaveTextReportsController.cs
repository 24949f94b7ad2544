/*
 * Builds one text report file out of whichever sections are selected: register groups, a single
 * PCI configuration value, a memory dump, a disassembly listing, open cache views and PCI
 * configuration-space dumps. WriteTextFile calls the section writers in a fixed order on FileName
 * and threads an append flag through them. The flag turns true after the first section that
 * reports it wrote, so only the first section can create or truncate the file and the rest add to
 * its end. Each writer checks its own selection flags and returns false before opening the file
 * when nothing is selected. The memory and disassembly inputs are marked NonSerialized and are
 * lost when the controller is serialized.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Drawing;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.Memory;
using LANLETRA.HDT.Functions; 
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.IOAccess;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Features.Registers;
using LANLETRA.HDT.Features.PCIDeviceSearch;

namespace LANLETRA.HDT.Features.SaveTextReportsFeature
{
	/// <summary>
	/// Operating mode used for the disassembly report
	/// </summary>
	public enum OP_MODE { MODE16 = 0, MODE32, MODE64, AUTO };

	/// <summary>
	/// Summary description for SaveTextReportsController.
	/// </summary>
	[Serializable]
	public class SaveTextReportsController : IHDTController
	{
		/// <summary>
		/// Every setting starts from its field initializer, so a new controller has all sections
		/// unselected, buses 0 to 255, and AUTO disassembly mode.
		/// </summary>
		public SaveTextReportsController()
		{
		}

		#region public methods

		/// <summary>
		/// Start and end form an inclusive range of bus numbers for WritePCIRegsToFile; an end
		/// below the start makes that section skip itself.
		/// </summary>
		public int PCIDeviceBusStart { get { return this.PCIBusLow; } set { this.PCIBusLow = value; } }

		/// <summary>
		/// Handed to MemoryController.SaveToText together with MemDisplaySize to lay out the memory
		/// dump.
		/// </summary>
		public int ColumnsPerLine { get { return this.ColsPerLine; } set { this.ColsPerLine = value; } }

		public int PCIDeviceBusEnd { get { return this.PCIBusHi; } set { this.PCIBusHi = value; } }

		public int MemDisplaySize { get { return this.memDisplaySize; } set { this.memDisplaySize = value; } }

		/// <summary>
		/// Only 0 to 4 are recognised in WritePCIRegsToFile, giving column widths of 8, 16, 32, 64
		/// and 128 bits; any other value, including the default 8, leaves byte-wide columns.
		/// </summary>
		public int PCIDisplaySize { get { return this.pciDisplaySize; } set { this.pciDisplaySize = value; } }

		/// <summary>
		/// These register flags are read by WriteRegistersToFile, one section each, with the
		/// compact form written last.
		/// </summary>
		public bool GPRChecked { get { return this.GPRchk; } set { this.GPRchk = value; } }

		public bool GPRCompactChecked { get { return this.GPRCchk; } set { this.GPRCchk = value; } }

		public bool rIPChecked { get { return this.rIPchk; } set { this.rIPchk = value; } }

		public bool MSRChecked { get { return this.MSRchk; } set { this.MSRchk = value; } }

		public bool SBRChecked { get { return this.SBRchk; } set { this.SBRchk = value; } }

		public bool MemoryDumpChecked { get { return this.MemDumpchk; } set { this.MemDumpchk = value; } }

		public bool MemoryDisasmChecked { get { return this.MemDisasmchk; } set { this.MemDisasmchk = value; } }

		/// <summary>
		/// The three cache flags choose which open cache views are saved; RefreshCacheChecked makes
		/// each chosen view re-read before it is written.
		/// </summary>
		public bool ICacheChecked { get { return this.ICacheChk; } set { this.ICacheChk = value; } }

		public bool DCacheChecked { get { return this.DCacheChk; } set { this.DCacheChk = value; } }

		public bool L2CacheChecked { get { return this.L2CacheChk; } set { this.L2CacheChk = value; } }

		public bool RefreshCacheChecked { get { return this.RefreshCacheChk; } set { this.RefreshCacheChk = value; } }

		public bool PCIDeviceChecked { get { return this.PCIchk; } set { this.PCIchk = value; } }

		public bool PCIValueChecked { get { return this.PCIvalue; } set { this.PCIvalue = value; } }
		
		/// <summary>
		/// The single target path used by WriteTextFile for every section.
		/// </summary>
		public string FileName { get { return this.fileName; } set { this.fileName = value; } }

		public int[] NodesCores { get { return this.nodecores; } set { this.nodecores = value; } }

		/// <summary>
		/// Node and Core only label the disassembly and cache sections; the register sections use
		/// the node and core passed to WriteTextFile, and the PCI scan reads the node field.
		/// </summary>
		public int Node { get { return this.node; } set { this.node = value; } }

		public int Core { get { return this.core; } set { this.core = value; } }

		/// <summary>
		/// When this is null the memory dump section is skipped even if selected.
		/// </summary>
		public MemoryInputs MemInputs { get { return this.m_memInputs; } set { this.m_memInputs = value; } }

		public MemoryInputs DisasmInputs { get { return this.m_disasmInputs; } set { this.m_disasmInputs = value; } }

		/// <summary>
		/// AUTO takes the code size of Platform.Current[0, 0], not of the Node and Core set here.
		/// </summary>
		public OP_MODE DisasmOpMode { get { return this.disasmBits; } set { this.disasmBits = value; } }

		/// <summary>
		/// Write-only; its value is passed to the PCIDeviceSearchController that WritePCIRegsToFile
		/// creates.
		/// </summary>
		public bool UseSPB { set { m_useSPB = value; } }

		/// <summary>
		/// Writes reg values to the specifies file.  
		/// </summary>
		/// <param name="filename">The full file name where register values will be saved.</param>
		/// <param name="appendToExistingFile">True if appending to an existing text save file.</param>
		public bool WriteRegistersToFile(string filename, bool appendToExistingFile, int node, int core)
		{
			RegisterController textFeature = null;
			// Only the first register section written may create the file; every later one must
			// append, so this is cleared after each write.
			bool createNew = !appendToExistingFile;

			bool fileWritten = false;
			// Sections go into the file in a fixed order: rIP, GPRs, MSRs, SBRs, then the compact
			// GPR table.
			if (this.rIPchk)
			{
				textFeature = new RegisterController();
				textFeature.Init("rIP");
				textFeature.Read(node, core);
				textFeature.SaveTextFile(createNew, filename, node, core, false);
				createNew = false;
				fileWritten = true;
			}

			if (this.GPRchk)
			{
				textFeature = new RegisterController();
				textFeature.Init("GPRs");
				textFeature.Read(node, core);
				textFeature.SaveTextFile(createNew, filename, node, core, false);
				createNew = false;
				fileWritten = true;
			}

			if (this.MSRchk)
			{
				textFeature = new RegisterController();
				textFeature.Init(FeatureNames.MSRRegistersForm);
				textFeature.Read(node, core);
				textFeature.SaveTextFile(createNew, filename, node, core, false);
				createNew = false;
				fileWritten = true;
			}

			if (this.SBRchk)
			{
				textFeature = new RegisterController();
				textFeature.Init("SBRs");
				textFeature.Read(node, core);
				textFeature.SaveTextFile(createNew, filename, node, core, false);
				createNew = false;
				fileWritten = true;
			}

			if (this.GPRCchk)
			{
				// Appends when an earlier register report has already been written; the header is
				// still printed when the caller started a new file.
				this.WriteGPRCompactToTextFile(filename, !createNew, !appendToExistingFile, node, core);
				fileWritten = true;
			}

			if (textFeature != null) textFeature.Dispose();

			// True when any register section was selected, which tells WriteTextFile to append
			// from then on.
			return fileWritten;
		}


		/// <summary>
		/// Reads one PCI configuration value through the legacy 0xCF8 address and 0xCFC data ports
		/// and writes it in hex under a short header.
		/// </summary>
		public bool WritePCIValueToTextFile(string filename, bool appendToExistingFile, int node, int core)
		{
			if (!this.PCIValueChecked) return false;
			RegisterController textFeature = new RegisterController();
			FileMode appendMode = FileMode.Create;
			if (appendToExistingFile) appendMode = FileMode.Append;

			// A missing file counts as a new report, so the header is written.
			if (!File.Exists(filename)) appendToExistingFile = false;

			FileStream fs = new FileStream(filename, appendMode, FileAccess.Write);
			StreamWriter sw = new StreamWriter(fs);
			sw.BaseStream.Seek(0, SeekOrigin.End);
			try
			{
				// GPRCompactHeader forces the header here too, even when appending.
				if (GPRCompactHeader || !appendToExistingFile || !File.Exists(filename))
				{
					sw.WriteLine("PCI Value");
					sw.WriteLine("Bus: " + this.PCIValueBus + " Device: 0x" + this.PCIValueDevice.ToString("X") + " Function: 0x" + this.PCIValueFunction.ToString("X") + " Offset: 0x" + this.PCIValueOffset.ToString("X") + " Size: " + this.PCIValueSize);
					sw.WriteLine("");
				}

				// Enable bit 31, bus in bits 16 to 23, device from bit 11, function from bit 8,
				// then the offset. Example: bus 0, device 0x18, function 3, offset 0x44 gives
				// 0x80000000 | 0xC000 | 0x300 | 0x44 = 0x8000C344.
				ulong address = 0x80000000;
				address |= (ulong)this.PCIValueBus << 16;
				address |= (ulong)this.PCIValueDevice << 11;
				address |= (ulong)this.PCIValueFunction << 8;
				address &= 0xffffff03;// clear offset
				address |= (ulong)this.PCIValueOffset;

				IOPort peTemp = new IOPort(0xCF8, 32);
				peTemp.Value = address;
				peTemp.WriteTarget();

				// The value is read from the data port after the address write, with PCIValueSize
				// as the port size.
				IOPort peTemp2 = new IOPort(0xCFC, this.PCIValueSize);
				peTemp2.ReadTarget();

				sw.WriteLine(peTemp2.Value.ToString("X"));
			}
			catch { }
			finally
			{
				sw.Flush();
				fs.Close();
				textFeature.Dispose();
			}
			return true;
		}


		/// <summary>
		/// Writes all memory window locations to the specified file.
		/// </summary>
		/// <param name="filename">The full file name where the memory contents will be saved.</param>
		/// <param name="appendToExistingFile">True if appending to an existing text save file.</param>
		public bool WriteMemoryToFile(string filename, bool appendToExistingFile)
		{
			// Returning false here keeps WriteTextFile's append flag unchanged.
			if (!this.MemoryDumpChecked || m_memInputs == null) return false;

			FileMode appendMode = FileMode.Create;
			if (appendToExistingFile) appendMode = FileMode.Append;

			FileStream fs = new FileStream(filename, appendMode, FileAccess.Write);
			StreamWriter sw = new StreamWriter(fs);
			sw.BaseStream.Seek(0, SeekOrigin.End);

			// Target memory is read fresh on every call. Nothing here catches, so a read failure
			// reaches WriteTextFile and ends the whole report.
			MemoryAccess am = MemoryController.Read(m_memInputs);
			MemoryController.SaveToText(am, sw, this.ColsPerLine, this.memDisplaySize);

			sw.Flush();
			fs.Close();


			return true;
		}

		/// <summary>
		/// Section order in the file: registers, PCI value, memory dump, disassembly, caches, PCI
		/// configuration space.
		/// </summary>
		public bool WriteTextFile(bool appendToFile, int node, int core)
		{
			// When appendToFile is false the first section that writes truncates FileName; once
			// any section writes, all following sections append.
			bool append = appendToFile;
			try
			{
				if (WriteRegistersToFile(this.FileName, append, node, core))
				{
					append = true;
				}

				if (WritePCIValueToTextFile(this.FileName, append, node, core))
				{
					append = true;
				}

				if (m_memInputs != null && WriteMemoryToFile(this.FileName, append))
				{
					append = true;
				}

				if (WriteDisasmToFile(this.FileName, append))
				{
					append = true;
				}

				if (WriteCacheToFile(this.FileName, append))
				{
					append = true;
				}
				if (WritePCIRegsToFile(this.FileName, append))
				{
					append = true;
				}

			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Write a Text File updated with memory reads if requested
		/// </summary>
		public bool WriteTextFile(bool appendToFile, int node, int core, bool createMemBufs)
		{
			// Refreshes the selected memory and disassembly inputs before writing, so the dumps
			// show current target memory rather than the last buffered read.
			if (this.MemDumpchk && m_memInputs != null)
				m_memInputs.Refresh();
			if (this.MemDisasmchk && m_disasmInputs != null)
				m_disasmInputs.Refresh();
			return this.WriteTextFile(appendToFile, node, core);
		}

		/// <summary>
		/// Writes disassembly window to the specified file.
		/// </summary>
		/// <param name="filename">The full file name where the disassembly will be saved.</param>
		/// <param name="appendToExistingFile">True if appending to an existing text save file.</param>
		public bool WriteDisasmToFile(string filename, bool appendToExistingFile)
		{
			if (!this.MemoryDisasmChecked) return false;

			FileMode appendMode = FileMode.Create;
			if (appendToExistingFile) appendMode = FileMode.Append;

			// Stays 32-bit only if DisasmOpMode holds a value outside the four enum members.
			CODE_SIZE codeBits = CODE_SIZE.CODESIZE_32;
			string bitString = "";

			if (this.DisasmOpMode == OP_MODE.AUTO)
			{
				codeBits = Platform.Current[0, 0].OpMode.CodeSize;
			}
			else if (this.DisasmOpMode == OP_MODE.MODE16)
			{
				codeBits = CODE_SIZE.CODESIZE_16;
			}
			else if (this.DisasmOpMode == OP_MODE.MODE32)
			{
				codeBits = CODE_SIZE.CODESIZE_32;
			}
			else if (this.DisasmOpMode == OP_MODE.MODE64)
			{
				codeBits = CODE_SIZE.CODESIZE_64;
			}
			// The label is built from the numeric value of the CODE_SIZE member, followed by "
			// Bit".
			bitString = ((int)codeBits).ToString() + " Bit";


			FileStream fs = new FileStream(filename, appendMode, FileAccess.Write);
			StreamWriter sw = new StreamWriter(fs);
			sw.BaseStream.Seek(0, SeekOrigin.End);

			try
			{
				// Two blank lines separate the disassembly from the section before it.
				sw.WriteLine();
				sw.WriteLine();
				MemoryInputs args = this.DisasmInputs;
				MemoryDisasm disassemb = MemoryController.ReadAndDisassemble(args, codeBits);

				sw.WriteLine("Node: " + this.Node + " Core: " + this.Core);
				// Start address and byte count are written in lowercase hex with no prefix.
				sw.WriteLine("Start Address: " + String.Format("{0:x}", disassemb.StartAddress));
				sw.WriteLine("Number of Bytes: " + String.Format("{0:x}", disassemb.DataCount));
				sw.WriteLine("Address Type: " + args.AddressType.ToString());
				sw.WriteLine();
				sw.WriteLine("Disassembly " + bitString);
				sw.WriteLine();

				foreach (InstructionData id in disassemb.Instructions)
				{
					string disLine = disassemb.GetAddressString((int)id.Offset, false) + "  ";

					// Each instruction's bytes fill a fixed ten-byte column of three characters
					// per byte, so mnemonics line up. A 3-byte instruction prints three "XX "
					// groups and seven blank groups. Bytes past the tenth are not shown.
					for (uint j = 0; j < 10; j++)
					{
						if (j < id.NumBytes)
							disLine += disassemb.GetMemByte((uint)(id.Offset) + j).ToString("X2") + " ";
						else
							disLine += "   ";
					}

					disLine += id.MnemonicOp + " " + id.MnemonicCode;
					sw.WriteLine(disLine);
				}

			}
			catch { }
			finally
			{
				sw.Flush();
				fs.Close();
			}
			return true;
		}


		/// <summary>
		/// Saves the text of open cache views whose type matches a checked cache flag; it returns
		/// true even if no such view is open.
		/// </summary>
		public bool WriteCacheToFile(string filename, bool appendToExistingFile)
		{
			if (!ICacheChecked && !DCacheChecked && !L2CacheChecked) return false;//-- nothing checked

			FileMode appendMode = FileMode.Create;
			if (appendToExistingFile) appendMode = FileMode.Append;

			FileStream fs = new FileStream(filename, appendMode, FileAccess.Write);
			StreamWriter sw = new StreamWriter(fs);
			sw.BaseStream.Seek(0, SeekOrigin.End);


			try
			{
				// GetFeatures contains all the currently opened features. So we can tell which ICaches, DCaches and L2Caches are open.
				ArrayList HDTFormList = HDTGlobals.HDTApplication.GetFeatures();
				// Only forms that implement both ISaveToText and ICacheFeatureType are used, and
				// their type string must match "ICache", "DCache" or "L2Cache" exactly.
				foreach (IHDTForm form in HDTFormList)
				{
					if (form is ISaveToText && form is ICacheFeatureType)
					{
						ICacheFeatureType formCache = form as ICacheFeatureType;
						if ((formCache.CacheFeatureType == "ICache" && ICacheChecked) || (formCache.CacheFeatureType == "DCache" && DCacheChecked) || (formCache.CacheFeatureType == "L2Cache" && L2CacheChecked))
						{
							// Triggers the view's own read action first so the saved text shows
							// current cache contents.
							if (RefreshCacheChecked)
							{
								if (form is IHDTFeatureController)
								{
									(form as IHDTFeatureController).HDTFeatureController.ReadClickAction();
								}
							}

							ISaveToText feature = (ISaveToText)form;
							// Every cache block is labelled with this controller's Node and Core,
							// whichever node the view shows.
							sw.WriteLine("Node: " + Node + " Core: " + Core);
							feature.SaveToText(sw);
							sw.WriteLine();
						}
					}
				}
			}
			catch { }
			finally
			{
				sw.Flush();
				fs.Close();
			}
			return true;
		}

		/// <summary>
		/// Expands each PCICell into four DisplayBytes through HexByteAt(0) to HexByteAt(3), so n
		/// cells give 4n entries.
		/// </summary>
		private ArrayList CreatePCIDisplayByte(ArrayList PCICellList)
		{
			ArrayList dbList = new ArrayList();

			for (int i = 0; i < PCICellList.Count; i++)
			{
				PCICell targetCell = PCICellList[i] as PCICell;

				for (int j = 0; j < 4; j++)
				{
					DisplayByte db = new DisplayByte(targetCell.HexByteAt(j));
					dbList.Add(db);
				}
			}
			return dbList;
		}

		public bool WritePCIRegsToFile(string filename, bool appendToExistingFile)
		{
			if (!this.PCIDeviceChecked) return false;
			// An inverted bus range writes nothing and leaves the file untouched.
			if (this.PCIDeviceBusEnd - this.PCIDeviceBusStart < 0) return false;

			this.pciAppend = appendToExistingFile;
			this.pciFilename = filename;

			FileMode appendMode = FileMode.Create;
			if (appendToExistingFile) appendMode = FileMode.Append;

			FileStream fs = new FileStream(filename, appendMode, FileAccess.Write);
			StreamWriter sw = new StreamWriter(fs);
			sw.BaseStream.Seek(0, SeekOrigin.End);
			this.pciStream = sw;

			try
			{
				// Lists every bus number in the inclusive range; the default 0 to 255 gives 256
				// entries.
				int[] devs = new int[this.PCIDeviceBusEnd - this.PCIDeviceBusStart + 1];
				for (int i = 0; i < devs.Length; i++)
				{
					devs[i] = this.PCIDeviceBusStart + i;
				}

				PCIDeviceSearchController pds = new PCIDeviceSearchController();
				pds.UseSPB = m_useSPB;
				pds.GetPCIDeviceInfo(devs, node);

				foreach (PCIDevice device in pds.DeviceList)
				{
					sw.WriteLine();
					sw.WriteLine(device.DeviceName + "  Bus: 0x" + device.BusNumber.ToString("X") + ", Device: 0x" + device.DeviceNumber.ToString("X") + ", Func: 0x" + device.FunctionNumber.ToString("X"));

					// In registers-only mode each named register is read and written as name
					// padded to 50 columns plus its value, and the hex dump is skipped.
					if (this.PCIRegsOnly)
					{
						foreach (PCIRegister r in device.PCIRegisterList.Registers)
						{
							r.ReadTarget();
							sw.WriteLine(r.Name.PadRight(50, ' ') + r.StrValue);
						}
						sw.WriteLine(Environment.NewLine);
						continue;
					}

					int spacer = 8;
					int rowNum = 0;

					int rowValue = 0;
					string tab = "\t";

					if (this.PCIDisplaySize == 0)
					{
						spacer = 8;
					}
					else if (this.PCIDisplaySize == 1)
					{
						spacer = 16;
					}
					else if (this.PCIDisplaySize == 2)
					{
						spacer = 32;
					}
					else if (this.PCIDisplaySize == 3)
					{
						spacer = 64;
					}
					else if (this.PCIDisplaySize == 4)
					{
						spacer = 128;
					}

					// Always read with display size 8; the chosen column width only changes how
					// the returned bytes are grouped below.
					ArrayList cellList = GetConfigSpace(device.BusNumber, device.DeviceNumber, device.FunctionNumber, 8, device.DeviceECS);
					string rowData = "";
					int wordsPerRow = spacer / 4;

					string spaces = "";

					sw.Write(tab);
					// The header has 128 / spacer columns labelled in steps of spacer / 8 bytes.
					// For 32-bit columns that is four labels: 0, 4, 8, C.
					for (int i = 0; i < 128 / spacer; i++)
					{
						sw.Write(rowValue.ToString("X"));
						rowValue += spacer / 8;
						spaces = "";
						for (int j = 0; j < wordsPerRow; j++)
						{
							spaces += " ";
						}
						sw.Write(spaces);
					}
					sw.WriteLine();

					sw.Write(tab);
					for (int i = 0; i < 128 / spacer; i++)
					{
						sw.Write("-");
						spaces = "";
						for (int j = 0; j < wordsPerRow; j++)
						{
							spaces += " ";
						}
						sw.Write(spaces);
					}



					sw.WriteLine();

					// Row labels count 16-byte rows in hex, not byte offsets: row "1" holds bytes
					// 0x10 to 0x1F.
					sw.Write(rowNum.ToString("X") + "|" + tab);

					for (int i = 0; i < cellList.Count; i++)
					{
						// A row breaks every 16 bytes. Each group size (1, 2, 4, 8 or 16) divides
						// 16, so i always lands exactly on a row start.
						if (((i > 0) && (i % 16 == 0)))
						{
							sw.WriteLine();
							rowNum++;
							sw.Write(rowNum.ToString("X") + "|" + tab);
							rowData = "";
						}

						if (spacer == 8)
						{
							rowData = string.Format("{0:x2} ", cellList[i]).ToUpper();
						}
						else if (spacer == 16)
						{
							// Group bytes are printed from high index to low, so little-endian
							// data reads as a value: bytes 0x86, 0x80 print as "8086".
							rowData = string.Format("{1:x2}{0:x2} ", cellList[i], cellList[i + 1]).ToUpper();
							i = i + 1;
						}
						else if (spacer == 32)
						{
							rowData = string.Format("{3:x2}{2:x2}{1:x2}{0:x2} ", cellList[i], cellList[i + 1], cellList[i + 2], cellList[i + 3]).ToUpper();
							i = i + 3;
						}
						else if (spacer == 64)
						{
							rowData = string.Format("{7:x2}{6:x2}{5:x2}{4:x2}{3:x2}{2:x2}{1:x2}{0:x2} ", cellList[i], cellList[i + 1], cellList[i + 2], cellList[i + 3], cellList[i + 4], cellList[i + 5], cellList[i + 6], cellList[i + 7]).ToUpper();
							i = i + 7;
						}
						else if (spacer == 128)
						{
							rowData = string.Format("{15:x2}{14:x2}{13:x2}{12:x2}{11:x2}{10:x2}{9:x2}{8:x2}{7:x2}{6:x2}{5:x2}{4:x2}{3:x2}{2:x2}{1:x2}{0:x2} ", cellList[i], cellList[i + 1], cellList[i + 2], cellList[i + 3], cellList[i + 4], cellList[i + 5], cellList[i + 6], cellList[i + 7], cellList[i + 8], cellList[i + 9], cellList[i + 10], cellList[i + 11], cellList[i + 12], cellList[i + 13], cellList[i + 14], cellList[i + 15]).ToUpper();
							i = i + 15;
						}
						sw.Write(rowData);
					}

					// A blank line separates one device's dump from the next.
					sw.WriteLine(Environment.NewLine);
				}
			}
			catch { }
			finally
			{
				sw.Flush();
				sw.Close();
				fs.Close();
			}
			return true;
		}

		/// <summary>
		/// Returns configuration space as a flat list of bytes. Each cell value is cast to uint and
		/// split by BitConverter into four bytes in machine byte order, so 64 cells give 256 bytes
		/// and, with ECS, 1024 cells give 4096 bytes.
		/// </summary>
		public ArrayList GetConfigSpace(int busNumber, int deviceNumber, int functionNumber, int displaySize, bool boolECS)
		{

			int numberDwordsPerRow = 128 / displaySize;
			int maximumValue;

			ArrayList cellList = new ArrayList();
			if (boolECS)
			{
				maximumValue = 1024;
			}
			else
			{
				maximumValue = 64;
			}

			for (int i = 0; i < maximumValue; i++)
			{

				PCICell cell = new PCICell(i * 1, 1, busNumber, deviceNumber, functionNumber, displaySize);
				cell.ReadTarget();
				cellList.Add(cell);
			}

			ArrayList cellByteList = new ArrayList();

			for (int i = 0; i < cellList.Count; i++)
			{
				Byte[] bytes = BitConverter.GetBytes((uint)(cellList[i] as PCICell).Value);

				for (int j = 0; j < bytes.Length; j++)
				{
					cellByteList.Add(bytes[j]);
				}
			}

			return cellByteList;
		}

		#endregion //public methods

		#region private methods

		/// <summary>
		/// Reads the compact GPR group and writes one row of values. The header of register names
		/// is added only when needed, so repeated appends to the same file build a table under one
		/// header.
		/// </summary>
		private void WriteGPRCompactToTextFile(string filename, bool appendToExistingFile, bool newReport, int node, int core)
		{
			RegisterController textFeature = new RegisterController();

			FileMode appendMode = FileMode.Create;
			if (appendToExistingFile) appendMode = FileMode.Append;

			// A missing file counts as a new report, so the header is written.
			if (!File.Exists(filename)) appendToExistingFile = false;

			FileStream fs = new FileStream(filename, appendMode, FileAccess.Write);
			StreamWriter sw = new StreamWriter(fs);
			sw.BaseStream.Seek(0, SeekOrigin.End);

			try
			{
				textFeature.Init("GPRCompact");
				textFeature.Read(node, core);

				// The name header is printed for a new file or report or when GPRCompactHeader is
				// set; otherwise only a data row is added, so repeated appends build a table under
				// one header.
				if (GPRCompactHeader || newReport || !appendToExistingFile || !File.Exists(filename))
				{
					sw.WriteLine("General Register (Compact)");
					sw.WriteLine("Node: " + node + " Core: " + core);
					string dataCompact;
					// The values in view[node][core] supply the column names; each is padded to 18
					// characters so the data row below lines up.
					for (int i = 0; i < textFeature.groupsInfo1.view[node][core].Length; i++)
					{
						dataCompact = ((HDTGridObject)textFeature.groupsInfo1.view[node][core][i]).Name;
						dataCompact = dataCompact.PadRight(18, ' ');
						sw.Write(dataCompact);
					}
					sw.WriteLine("");
				}

				// The data row is written on every call, whether or not a header was written.
				for (int i = 0; i < textFeature.groupsInfo1.view[node][core].Length; i++)
				{
					string dataCompact = ((HDTGridObject)textFeature.groupsInfo1.view[node][core][i]).Data;
					dataCompact = dataCompact.PadRight(18, ' ');
					sw.Write(dataCompact);
				}
				sw.WriteLine("");
			}
			catch { }
			finally
			{
				sw.Flush();
				fs.Close();
				textFeature.Dispose();
			}


		}
		#endregion

		#region private data members

		/// <summary>
		/// General registers selection flag
		/// </summary>
		private bool GPRchk = false;

		/// <summary>
		/// General registers (compact) selection flag
		/// </summary>
		private bool GPRCchk = false;

		/// <summary>
		/// rIP registers selection flag
		/// </summary>
		private bool rIPchk = false;

		/// <summary>
		/// MSR registers selection flag
		/// </summary>
		private bool MSRchk = false;

		/// <summary>
		/// SBRs selection flag
		/// </summary>
		private bool SBRchk = false;

		/// <summary>
		/// Memory dump selection flag
		/// </summary>
		private bool MemDumpchk = false;

		/// <summary>
		/// Memory Disasm selection flag
		/// </summary>
		private bool MemDisasmchk = false;

		/// <summary>
		/// Columns per line.
		/// </summary>
		private int ColsPerLine = 8;

		/// <summary>
		/// PCI Device Word selection flag
		/// </summary>
		private bool PCIchk = false;

		/// <summary>
		/// PCI Device Value selection flag
		/// </summary>
		private bool PCIvalue = false;

		/// <summary>
		/// PCI bus low
		/// </summary>
		private int PCIBusLow = 0;

		/// <summary>
		/// PCI bus high
		/// </summary>
		private int PCIBusHi = 255;

		private string pciFilename = "";

		private bool pciAppend = false;

		/// <summary>
		/// When set, the PCI dump lists named registers instead of raw hex.
		/// </summary>
		public bool PCIRegsOnly = false;

		/// <summary>
		/// Forces headers in both the compact GPR table and the PCI value section, even when
		/// appending.
		/// </summary>
		public bool GPRCompactHeader = false;

		private bool m_useSPB = true;

		private bool ICacheChk = false;

		private bool DCacheChk = false;

		private bool L2CacheChk = false;

		private bool RefreshCacheChk = false;

		private OP_MODE disasmBits = OP_MODE.AUTO;

		private int memDisplaySize = 8;

		private int pciDisplaySize = 8;


		/// <summary>
		/// Memory memInputs
		/// </summary>
		[NonSerialized]
		private MemoryInputs m_memInputs = null;


		/// <summary>
		/// Memory memInputs for disassembly
		/// </summary>
		[NonSerialized]
		private MemoryInputs m_disasmInputs = null;

		/// <summary>
		/// These fields build the 0xCF8 address and choose the port size for the PCI value section.
		/// </summary>
		public int PCIValueBus = 0;

		public int PCIValueDevice = 0;

		public int PCIValueFunction = 0;

		public int PCIValueOffset = 0;

		public int PCIValueSize = 8;

		#endregion //private data members

		/// <summary>
		/// Set by WritePCIRegsToFile to the writer it opens.
		/// </summary>
		private StreamWriter pciStream;
		private string fileName;
		private int[] nodecores;
		private int node;
		private int core;
	}
}
