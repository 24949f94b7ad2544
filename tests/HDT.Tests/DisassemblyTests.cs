/*
 * Tests the Disassembly window, breakpoints, step over and run to cursor, Windows symbol lookup,
 * chunked disassembly, the DRAM Address Translator and the BIOS Debugger against the shared
 * target. The helpers read and write registers and memory and assert that each access succeeds,
 * and At builds linear-address inputs. Tests that change breakpoints, rIP, RFLAGS or core 1's
 * paging put the target back in finally. Reset is used for breakpoints and registers, and
 * PagedCore1 with 0x60000010 and 0 for paging, so every test starts from the reset state.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LANLETRA.HDT.Features.AddressTranslator;
using LANLETRA.HDT.Features.BIOSDebugger;
using LANLETRA.HDT.Features.Disassembly;
using LANLETRA.HDT.Functions.Breakpoints;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.OperatingMode;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.WinSymbols;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.Disassembly;
using Xunit;

namespace HDT.Tests
{
	/// <summary>Disassembly, BIOS Debugger and Address Translator on the stand-in target (BIOS code at F000:E05B).</summary>
	[Collection("Target")]
	public class DisassemblyTests
	{
		/// <summary>
		/// Linear address of F000:E05B: 0xF000 * 16 + 0xE05B = 0xFE05B.
		/// </summary>
		const ulong Rip0 = 0xFE05B;

		class DisasmWindow : DisassemblyForm
		{
			public DisasmWindow(DisassemblyController c) : base("Disassembly", c) { }
			/// <summary>
			/// Exposes the window's protected disassembly control.
			/// </summary>
			public DisassemblyGUIControl Gui => m_disasmGUIControl;
		}

		static T Field<T>(object o, string name) =>
			(T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

		static Register Reg(Core c, string id) => c.RegisterArray.RegByID(id);

		static void Set(Core c, string id, ulong v)
		{
			Register r = Reg(c, id);
			r.Value = v;
			Assert.True(r.WriteTarget());
		}

		static ulong Get(Core c, string id)
		{
			Register r = Reg(c, id);
			Assert.True(r.ReadTarget());
			return r.Value;
		}

		static byte[] Peek(Core c, ulong addr, uint n)
		{
			MemoryAccess m = new MemoryAccess(c, addr, 0ul);
			Assert.Equal(MEM_WARNING_CODE.ACCESS_OK, m.ReadTarget(n));
			return m.GetMemBytes();
		}

		static void Poke(Core c, ulong addr, params byte[] b) =>
			Assert.Equal(MEM_WARNING_CODE.ACCESS_OK, new MemoryAccess(c, addr, 0ul).WriteTarget(b));

		/// <summary>
		/// With ADDRESS_TYPE.LINEAR, SegmentOffset holds the whole linear address.
		/// </summary>
		static MemoryInputs At(Core c, ulong linear, uint n)
		{
			MemoryInputs mi = new MemoryInputs(c);
			mi.AddressType = ADDRESS_TYPE.LINEAR;
			mi.SegmentOffset = linear;
			mi.NumBytes = n;
			return mi;
		}

		/// <summary>Halts every core, clears the debug registers and puts core 0 back at the reset rIP.</summary>
		static void Reset()
		{
			// Halts the cores first so the deletes and register writes reach a stopped target.
			JTagOperation.EnterHDTDebugModeAll();
			foreach (Node n in Platform.Current.NodeList)
				foreach (Core c in n.Cores)
				{
					foreach (HardwareBreakpoint bp in c.Breakpoints.HWBreakpoints) bp.Delete();
					// Deleting removes the breakpoint from SWBreakpoints, so the loop runs over a
					// copy; enumerating the live list would throw.
					foreach (SoftwareBreakpoint bp in new ArrayList(c.Breakpoints.SWBreakpoints)) bp.Delete();
					Set(c, "10000000008", 2);                                  // RFLAGS (exits set RF)
				}
			// 0xFE05B & 0xFFFF = 0xE05B, the offset inside CS F000.
			Set(Platform.Current[0, 0], "10000000009", Rip0 & 0xFFFF);
		}

		static void PagedCore1(ulong cr0, ulong cr3)
		{
			Core c = Platform.Current[0, 1];
			Set(c, "20000000000", cr0);
			Set(c, "2000000010A", cr3);
			// Works out core 1's operating mode again from the new register values; without this
			// the core keeps its earlier mode.
			c.OpMode.ResetOpMode();
		}

		[Fact]
		public void DisassemblyWindowShowsTargetCodeAtTheAddress()
		{
			DisassemblyController ctl = new DisassemblyController();
			using (DisasmWindow f = new DisasmWindow(ctl))
			{
				f.Show();
				f.Gui.SetMemoryInputs(At(Platform.Current[0, 0], Rip0, 0x20));
				f.HDTFeatureController.ReadClickAction();
				HDTGridControl g = f.Gui.GridMemData;
				// Row 1 shows the linear address 000FE05B.
				Assert.Equal("000FE05B", g[1, 2].Text);
				Assert.Equal("cli", g[1, 4].Text);
				// The bytes BC 00 7C decode as mov sp, 7c00h.
				Assert.Equal("BC 00 7C", g[6, 3].Text);
				Assert.Equal("sp, 7c00h", g[6, 5].Text);
				Assert.Equal("jne", g[11, 4].Text);
				Assert.Equal("e06ah", g[11, 5].Text);
				f.Close();
			}
		}

		[Fact]
		public void BreakpointsReachTheTarget()
		{
			Core c = Platform.Current[0, 0];
			DisassemblyController ctl = new DisassemblyController();
			ctl.SetNodeCore(0, 0);
			BreakpointController bpc = BreakpointController.Current;   // FrmMain makes it at start
			try
			{
				// The simulated BIOS area is DRAM through variable MTRR 0 (what BIOS would set).
				Set(c, "300000002FF", 0x800);
				Set(c, "300C0010010", 1ul << 20);
				Set(c, "30000000200", 6);
				Set(c, "30000000201", 0xFFF00800);

				// The address goes into register 20000000002, and DR7 enables it.
				Assert.NotNull(ctl.InsertHwBp(0xFE06A));
				Assert.Equal(0xFE06Aul, Get(c, "20000000002"));
				Assert.Equal(2ul, Get(c, "20000000006") & 3);          // DR7 G0
				Assert.True(ctl.InsertSwBp(0xFE068));

				// Resumes every core, so core 0 runs into the hardware breakpoint.
				Assert.True(JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME));
				// Core 0 ran into the hardware breakpoint; while core 1 runs the trap byte is in memory.
				Assert.Equal(0xE06Aul, Get(c, "10000000009"));
				Assert.Equal(0xCC, Peek(c, 0xFE068, 1)[0]);
				JTagOperation.IsDBReadyAssertedAll();
				// After the poll the original byte 0xE6 is back in place of the trap byte.
				Assert.Equal(0xE6, Peek(c, 0xFE068, 1)[0]);

				// Removing clears both the register and the core's breakpoint list.
				Assert.True(ctl.RemoveHwBp(0xFE06A));
				Assert.Equal(0ul, Get(c, "20000000002"));
				Assert.Null(c.Breakpoints.GetHardwareBreakpoint(0xFE06A));
			}
			finally
			{
				Reset();
				// Clears the memory-type registers set above.
				foreach (string id in new[] { "300000002FF", "300C0010010", "30000000200", "30000000201" }) Set(c, id, 0);
			}
		}

		[Fact]
		public void AutoTrackFollowsRipAfterStepOver()
		{
			DisassemblyController ctl = new DisassemblyController();
			using (DisasmWindow f = new DisasmWindow(ctl))
			{
				try
				{
					f.Show();
					f.Gui.SetMemoryInputs(At(Platform.Current[0, 0], Rip0, 0x20));
					f.HDTFeatureController.ReadClickAction();
					// With auto track on, refreshing shows the code at rIP.
					f.Gui.AutoTrackEnabled = true;
					f.Gui.RefreshGrid();
					Assert.Equal(Rip0, f.Gui.GetMemoryInputs().GetLinearAddress());

					Assert.True(ctl.StepOver(f.Gui.m_ExitCommand, Rip0));  // cli: temporary breakpoint on the next row
					JTagOperation.IsDBReadyAssertedAll();                 // the poll: the window removes it and re-reads
					// cli is one byte long, so stepping over it leaves rIP at 0xE05B + 1.
					Assert.Equal(0xE05Cul, Get(Platform.Current[0, 0], "10000000009"));
					Assert.Equal(0xFE05Cul, f.Gui.GetMemoryInputs().GetLinearAddress());
					// The temporary breakpoint is gone after the poll.
					Assert.Null(Platform.Current[0, 0].Breakpoints.GetHardwareBreakpoint(0xFE05C));
				}
				finally { f.Close(); Reset(); }
			}
		}

		[Fact]
		public void SymbolsFindTheModuleButNoSymbolFile()
		{
			Core c = Platform.Current[0, 0];
			const ulong B = 0x400000;
			// A minimal PE image following the PE format. Offset 60 holds 0x80, the PE header's
			// offset. The optional header starts at 0x80 + 4 + 20 = 0x98.
			Poke(c, B, 0x4D, 0x5A);
			Poke(c, B + 60, 0x80);
			Poke(c, B + 0x80, 0x50, 0x45, 0, 0);
			Poke(c, B + 0x98, 0x0B, 0x01);                       // PE32
			Poke(c, B + 0x98 + 56, 0, 0x20);                     // image size 0x2000
			Poke(c, B + 0x98 + 144, 0, 0x02);                    // debug directory at 0x200
			Poke(c, B + 0x200 + 12, 2, 0, 0, 0, 0x20, 0, 0, 0, 0, 0x03);  // CodeView, 0x20 bytes at 0x300
			Poke(c, B + 0x300, System.Text.Encoding.ASCII.GetBytes("RSDS\0\0\0\0hdt.pdb\0"));
			// The code at 0x1000 is nop, nop, ret.
			Poke(c, B + 0x1000, 0x90, 0x90, 0xC3);

			DisassemblyController ctl = new DisassemblyController();
			ctl.SetNodeCore(0, 0);
			WinSymbolSupportInfo sym = new WinSymbolSupportInfo();
			sym.Enabled = true;
			// The symbol path does not exist. Disassembly must still work without symbols.
			sym.SymbolPath = "/nowhere";
			Assert.True(ctl.ReadTarget(At(c, B + 0x1000, 3), sym));
			Assert.Equal(new[] { "nop", "nop", "ret" }, new[] { ctl.InstrNode(0).Mnemonic, ctl.InstrNode(1).Mnemonic, ctl.InstrNode(2).Mnemonic });

			MemoryDisasm md = new MemoryDisasm(At(c, B + 0x1000, 3));
			Assert.True(md.ReadAndDisassemble(3, CODE_SIZE.CODESIZE_32));
			WinSymbolsController wsc = new WinSymbolsController("/nowhere");
			Assert.True(wsc.GetInstructionSymbols(md, 0, md.Instructions.Count));
			// The message joins the symbol path with the pdb name taken from the CodeView record.
			Assert.Contains("could not find the symbol file /nowhere\\hdt.pdb", wsc.ErrorMessage);
		}

		[Fact]
		public void DisassemblyReadInChunksDecodesACutInstructionWhole()
		{
			Core c = Platform.Current[0, 0];
			Poke(c, 0x401100, 0x90, 0xB8, 0x78, 0x56, 0x34, 0x12, 0xC3);   // nop / mov eax,12345678h / ret
			MemoryDisasm md = new MemoryDisasm(At(c, 0x401100, 7));
			Assert.True(md.ReadAndDisassemble(3, CODE_SIZE.CODESIZE_32));      // ends inside the mov
			// The second chunk finishes the mov. It starts at offset 1 and is 5 bytes long (B8
			// plus a 32-bit immediate), so ret is at offset 6.
			Assert.True(md.ReadAndDisassemble(4, CODE_SIZE.CODESIZE_32));
			Assert.Equal(new ulong[] { 0, 1, 6 }, md.Instructions.Cast<InstructionData>().Select(i => i.Offset));
			Assert.Equal(5, ((InstructionData)md.Instructions[1]).NumBytes);
			Assert.Equal("ret", ((InstructionData)md.Instructions[2]).Mnemonic);
		}

		[Fact]
		public void AddressTranslatorWalksBothWaysAndWritesEntries()
		{
			Core c = Platform.Current[0, 1];
			try
			{
				PagedCore1(0x80000011, 0x10000);
				// Linear 0x403123 has directory index 0x403123 >> 22 = 1. Its entry is at 0x10000
				// + 1 * 4 = 0x10004 and holds 0x00011001: a present entry pointing to the table at
				// 0x11000.
				Poke(c, 0x10004, 0x01, 0x10, 0x01, 0);               // directory 1 -> table 0x11000
				// The table index is (0x403123 >> 12) & 0x3FF = 3. Its entry is at 0x11000 + 3 * 4
				// = 0x1100C and points to page 0x345000, so 0x403123 translates to 0x345000 +
				// 0x123 = 0x345123.
				Poke(c, 0x1100C, 0x01, 0x50, 0x34, 0);               // table 3 -> page 0x345000
				using (FrmAddrTranslator f = new FrmAddrTranslator("DRAM Address Translator", new AddrTranslatorController()))
				{
					f.Show();
					// The first item 0 asks for linear to physical, and 1 (below) asks for
					// physical to linear.
					f.InitializeForm(new ArrayList { 0ul, 0x403123ul, 0, 1 });
					Assert.Equal(0x345123ul, f.PhysicalAddress);
					HDTGridControl g = Field<HDTGridControl>(f, "gcPageTables");
					// The walk gives three rows.
					Assert.Equal(3, g.RowCount);
					Assert.Equal("Page Table", g[2, 2].Text);
					// Row 2 shows the page table entry at 0x1100C.
					Assert.Equal("1100C", g[2, 3].Text);

					// The backward search finds 0x403123 for 0x345123.
					f.InitializeForm(new ArrayList { 1ul, 0x345123ul, 0, 1 });
					Assert.Equal("403123", g[1, 1].Text);
					// An entry edited in the physical to linear result is written to target memory.
					((HDTGridObject)g[2, 6].Tag).Data = "00346001";
					f.HDTFeatureController.WriteClickAction();
					Assert.Equal(new byte[] { 0x01, 0x60, 0x34, 0 }, Peek(c, 0x1100C, 4));
					// A field edited in the copied entry changes that entry: R/W set writes 03.
					MemoryLocation entry = (MemoryLocation)((HDTGridObject)g[2, 6].Tag).TargetData;
					((LANLETRA.HDT.Functions.ITargetValue)entry.DisplayableFields[1]).Value = 1;
					Assert.True(entry.WriteTarget());
					Assert.Equal(new byte[] { 0x03, 0x60, 0x34, 0 }, Peek(c, 0x1100C, 4));
					f.InitializeForm(new ArrayList { 0ul, 0x403123ul, 0, 1 });
					// The edited entry now maps 0x403123 to 0x346123.
					Assert.Equal(0x346123ul, f.PhysicalAddress);
					f.Close();
				}
			}
			finally { PagedCore1(0x60000010, 0); }
		}

		[Fact]
		public void TranslationOutsidePagingAndOnMissingEntries()
		{
			AddrTranslatorController ctl = new AddrTranslatorController();
			string err;
			// Real mode: linear is physical, no tables, nothing to search backwards.
			Assert.Equal(0x12345ul, ctl.GetPhysicalAddress(0, 1, 0x12345, out err));
			Assert.Empty(ctl.GridObjects);
			Assert.Empty(ctl.GetLinearAddresses(0, 1, 0x12345));
			try
			{
				PagedCore1(0x80000011, 0x20000);
				// Linear 0x1000 uses directory entry 0, which is zero and so not present.
				Poke(Platform.Current[0, 1], 0x20000, 0, 0, 0, 0);   // directory entry 0 not present
				ctl.GetPhysicalAddress(0, 1, 0x1000, out err);
				// The error is set, but the rows of the partial walk stay.
				Assert.False(string.IsNullOrEmpty(err));
				Assert.NotEmpty(ctl.GridObjects);
				// A search that finds nothing leaves no rows of the earlier walk behind.
				Assert.Empty(ctl.GetLinearAddresses(0, 1, 0xFFFFF000));
				Assert.Empty(ctl.GridObjects);
				// PAE with no pointer-table entry present: nothing to search.
				Set(Platform.Current[0, 1], "20000000001", 0x20);
				PagedCore1(0x80000011, 0x20000);
				// Four zeroed 8-byte entries, none of them present.
				Poke(Platform.Current[0, 1], 0x20000, new byte[32]);
				Assert.Empty(ctl.GetLinearAddresses(0, 1, 0x1000));
			}
			finally
			{
				Set(Platform.Current[0, 1], "20000000001", 0);
				PagedCore1(0x60000010, 0);
			}
		}

		[Fact]
		public void StepOverAJumpStopsAtItsTargetAndTempBreakpointsAreRestored()
		{
			Core c = Platform.Current[0, 0];
			DisassemblyController ctl = new DisassemblyController();
			ctl.SetNodeCore(0, 0);
			// Keeps the original bytes so finally can put them back.
			byte[] old = Peek(c, 0xFE072, 2);
			try
			{
				Poke(c, 0xFE072, 0xEB, 0x02);                         // jmp +2
				Set(c, "10000000009", 0xE072);
				// StepOver works on the instructions read here.
				Assert.True(ctl.ReadTarget(At(c, 0xFE072, 8), new WinSymbolSupportInfo()));
				Assert.True(ctl.StepOver("", 0xFE072));
				// The jmp is 2 bytes long, so its target is 0xFE074 + 2 = 0xFE076, not the next
				// row at 0xFE074.
				Assert.NotNull(c.Breakpoints.GetHardwareBreakpoint(0xFE076));   // on the target, not on the next row
				Assert.Null(c.Breakpoints.GetHardwareBreakpoint(0xFE074));
				Assert.Equal(0xE076ul, Get(c, "10000000009"));
				Assert.True(ctl.RemoveTempHwBp());
				Assert.Null(c.Breakpoints.GetHardwareBreakpoint(0xFE076));

				// Run to cursor onto a user's disabled breakpoint re-disables it instead of deleting it.
				ctl.InsertHwBp(0xFE078);
				Assert.True(ctl.DisableHwBp(0xFE078));
				Assert.True(ctl.RunToCursor(0xFE078, ""));
				Assert.Equal(0xE078ul, Get(c, "10000000009"));
				Assert.True(ctl.RemoveTempHwBp());
				// The user's breakpoint survives the run to cursor, disabled as before.
				Assert.False(c.Breakpoints.GetHardwareBreakpoint(0xFE078).Enabled);
			}
			finally
			{
				Reset();
				Poke(c, 0xFE072, old);
			}
		}

		[Fact]
		public void BiosDebuggerShowsRegistersAndCodeAtRip()
		{
			BIOSDebuggerController ctl = new BIOSDebuggerController();
			using (FrmBIOSDebugger f = new FrmBIOSDebugger("BIOS Debugger", ctl))
			{
				f.Show();
				// Lets the window's load handling finish before its grids are read.
				Application.DoEvents();
				HDTGridControl regs = Field<HDTGridControl>(f, "gcGenRegisters");
				bool rip = false;
				for (int r = 1; r <= regs.RowCount; r++)
					for (int col = 1; col < regs.ColCount; col++)
						if (regs[r, col].Text == "rIP=") rip = regs[r, col + 1].Text.EndsWith("E05B");
				Assert.True(rip);
				// The reset target runs 16-bit code: the 64-bit view and R8-R15 start off.
				Assert.False(Field<MenuItem>(f, "miGenReg").Checked);
				// A row height of 0 hides R8 and the rows after it.
				Assert.Equal(0, regs.RowHeights[Field<int>(f, "m_R8Row")]);
				DisassemblyGUIControl d = Field<DisassemblyGUIControl>(f, "disasmGUIControl");
				// Row 0 is the header, so rIP's row is its instruction index minus the top index
				// plus 1; with index 10 and top 4 that is row 7.
				int row = Field<int>(f, "m_csripIndex") - Field<int>(f, "m_topInstructionIndex") + 1;
				Assert.Equal("F000:E05B", d.GridMemData[row, 2].Text);
				Assert.Equal("cli", d.GridMemData[row, 4].Text);
				f.Close();
			}
		}

		[Fact]
		public void BiosDebuggerWindowAroundRipAndRegisterApply()
		{
			Core c = Platform.Current[0, 0];
			BIOSDebuggerController ctl = new BIOSDebuggerController();
			DisasmViewController dv = ctl.DisasmViewController;
			dv.SetNodeCore(0, 0);
			ulong rip;
			int idx;
			// Returns true when a new window of instructions was built. rIP's index is
			// NUM_INSTRS_READ, so that many instructions come before it.
			Assert.True(dv.GenerateInstructions(out rip, out idx));
			Assert.Equal(Rip0, rip);
			Assert.Equal(DisasmViewController.NUM_INSTRS_READ, idx);
			// The start address plus the instruction's offset gives rIP back.
			Assert.Equal(Rip0, dv.StartAddress + dv.InstrNode(idx).Offset);
			Assert.False(dv.GenerateInstructions(out rip, out idx));    // rIP still inside: no new window

			// Apply writes the general registers only; an edited segment register is re-read.
			try
			{
				ctl.ReadRegisters(0, 0);
				HDTGridObject rax = ctl.GetGenRegGridObject(0, 0)[0];
				HDTGridObject cs = ctl.GetSegRegGridObject(0, 0)[0];
				rax.Data = "1234";
				cs.Data = "1000";
				ctl.WriteRegisters(0, 0);
				ctl.ReadRegisters(0, 0);
				Assert.Equal(0x1234ul, Get(c, "10000000000"));
				// CS keeps F000 even though 1000 was entered, because Apply writes only the
				// general registers.
				Assert.Equal(0xF000ul, Get(c, "200000000E1"));
			}
			finally { Set(c, "10000000000", 0); }
		}

		[Fact]
		public void BiosDebuggerIoAndPciBreakpoints()
		{
			Core c = Platform.Current[0, 0];
			BIOSDebuggerController ctl = new BIOSDebuggerController();
			try
			{
				Assert.True(ctl.SetIOBreakpoint(0, 0, 0x80, 0x55, 0xFF));
				// The port number goes into register 20000000002.
				Assert.Equal(0x80ul, Get(c, "20000000002"));
				Assert.Equal(2ul, (Get(c, "20000000006") >> 16) & 3);    // DR7 RW0 = I/O
				Assert.Equal(8ul, Get(c, "20000000001") & 8);             // CR4.DE
				// The data 0x55 and the mask 0xFF are written to their own registers.
				Assert.Equal(new ulong[] { 0x25, 0x55, 0xFF }, new[] { Get(c, "300C001100A"), Get(c, "300C0011016"), Get(c, "300C0011017") });
				Assert.Equal("IO Breakpoint at port 0x80, Data 0x55, Data Mask 0xFF", ctl.GetBreakpointInfo(0, 0));

				ctl.DeleteBreakpoint(0, 0);
				Assert.False(ctl.IsHarwareBreakpointSet(0, 0));
				Assert.True(ctl.SetPCIBreakpoint(0, 0, 0, 0x18, 3, 0x10));
				// 0xCF8 is the PCI configuration address port.
				Assert.Equal(0xCF8ul, Get(c, "20000000002"));
				Assert.Equal(0x8000C340ul, Get(c, "300C0011016"));
				Assert.Equal(0x80FFFFFCul, Get(c, "300C0011017"));
				Assert.True(ctl.SetPCIBreakpoint(0, 0, 1, 2, 1));
				Assert.Equal(0x80011100ul, Get(c, "300C0011016"));
				Assert.Equal(0x80FFFF00ul, Get(c, "300C0011017"));
				// A plain I/O breakpoint after them matches any data.
				Assert.True(ctl.SetIOBreakpoint(0, 0, 0x80));
				// The mask is cleared to 0, so any data matches.
				Assert.Equal(0ul, Get(c, "300C0011017"));
				Assert.True(ctl.DelAllHwBreakpoints(0, 0));
				Assert.False(ctl.IsHarwareBreakpointSet(0, 0));
			}
			finally
			{
				Reset();
				// Clears the CR4 bits that the I/O breakpoint set.
				Set(c, "20000000001", 0);
				foreach (string id in new[] { "300C001100A", "300C0011016", "300C0011017" }) Set(c, id, 0);
			}
		}
	}
}
