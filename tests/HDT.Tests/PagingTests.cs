/*
 * Checks that the core turns linear addresses into physical ones in each paged x86 mode: 32-bit,
 * PAE and four-level long mode. For each mode, SetMode loads CR0, CR4, EFER and CR3. Poke then
 * writes one present entry per table level into target memory, and the walk must end at the
 * expected frame plus the low 12 bits of the address. The last step clears a present bit and
 * expects an error instead of an address. The finally block leaves paging off for later tests.
 */
using System;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using Xunit;

namespace HDT.Tests
{
	/// <summary>Linear to physical walks of each paged operating mode over page tables in target memory.</summary>
	[Collection("Target")]
	public class PagingTests
	{
		/// <summary>
		/// Writes the first size bytes of the value's BitConverter form. On a little-endian host
		/// these are its low bytes, so size 4 writes a 32-bit entry.
		/// </summary>
		static void Poke(Core core, ulong addr, ulong value, int size)
		{
			byte[] b = BitConverter.GetBytes(value);
			Array.Resize(ref b, size);
			Assert.Equal(MEM_WARNING_CODE.ACCESS_OK, new MemoryAccess(core, addr, 0ul).WriteTarget(b));
		}

		static void SetMode(Core core, ulong cr0, ulong cr4, ulong efer, ulong cr3)
		{
			// Each ID string is paired with the value written to it, in the order cr0, cr4, efer,
			// cr3.
			foreach (var (id, v) in new[] { ("20000000000", cr0), ("20000000001", cr4), ("300C0000080", efer), ("2000000010A", cr3) })
			{
				Register r = core.RegisterArray.RegByID(id);
				r.Value = v;
				Assert.True(r.WriteTarget());
			}
			// Runs only after all four register writes have passed, never between them.
			core.OpMode.ResetOpMode();
		}

		[Fact]
		public void EachPagedModeWalksItsTables()
		{
			Core core = Platform.Current[0, 1];
			// Bit 0 of each entry; without it the walk stops, as the last step shows.
			const ulong P = 1;
			try
			{
				// 32-bit non-PAE: directory and table of 4-byte entries.
				ulong lin = 0x00403123;
				SetMode(core, 0x80000011, 0, 0, 0x10000);
				// For 0x00403123, lin >> 22 is 1, so the directory entry sits at 0x10004. The
				// table index (0x403 & 0x3FF) is 3, so the table entry is at 0x1100C. The offset
				// 0x123 is added to 0x345000.
				Poke(core, 0x10000 + (lin >> 22) * 4, 0x11000 | P, 4);
				Poke(core, 0x11000 + ((lin >> 12) & 0x3FF) * 4, 0x345000 | P, 4);
				Assert.Equal(0x345123ul, core.OpMode.GetPhysicalAddress(lin));

				// PAE: pointer table, directory, table of 8-byte entries.
				lin = 0x40403123;
				SetMode(core, 0x80000011, 0x20, 0, 0x20000);
				// For 0x40403123 the indexes are 1, 2 and 3, so the three entries sit at 0x20008,
				// 0x21010 and 0x22018.
				Poke(core, 0x20000 + (lin >> 30) * 8, 0x21000 | P, 8);
				Poke(core, 0x21000 + ((lin >> 21) & 0x1FF) * 8, 0x22000 | P, 8);
				Poke(core, 0x22000 + ((lin >> 12) & 0x1FF) * 8, 0x1234000 | P, 8);
				Assert.Equal(0x1234123ul, core.OpMode.GetPhysicalAddress(lin));

				// Long mode: four levels.
				lin = 0x0000008040403123;
				// EFER 0x500 sets LME and LMA. For 0x8040403123 the four indexes are 1, 1, 2 and
				// 3.
				SetMode(core, 0x80000011, 0x20, 0x500, 0x30000);
				Poke(core, 0x30000 + ((lin >> 39) & 0x1FF) * 8, 0x31000 | P, 8);
				Poke(core, 0x31000 + ((lin >> 30) & 0x1FF) * 8, 0x32000 | P, 8);
				Poke(core, 0x32000 + ((lin >> 21) & 0x1FF) * 8, 0x33000 | P, 8);
				Poke(core, 0x33000 + ((lin >> 12) & 0x1FF) * 8, 0x5678000 | P, 8);
				Assert.Equal(0x5678123ul, core.OpMode.GetPhysicalAddress(lin));

				// A clear present bit ends the walk with an error.
				Poke(core, 0x33000 + ((lin >> 12) & 0x1FF) * 8, 0x5678000, 8);
				Assert.False(core.OpMode.GetPhysicalAddress(lin, out ulong _, out string error));
				Assert.NotEqual("", error);
			}
			finally
			{
				// Turns paging off and zeroes CR4, EFER and CR3, even when an assertion above
				// failed.
				SetMode(core, 0x60000010, 0, 0, 0);
			}
		}
	}
}
