/*
 * Exercises the debug target through the shared singletons JTagLib.Current and Platform.Current.
 * It covers the probe's CPU IDs, the platform and tables built from the database, register and
 * memory round trips, PCI configuration reads, halting by debug request, and batched operations.
 * Each round trip writes through one object or element and reads back through another, so a pass
 * shows the value went through the target.
 */
using System.Collections;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.PCIDevices;
using LANLETRA.HDT.Functions.Registers;
using Xunit;

namespace HDT.Tests
{
	/// <summary>The target as the program reaches it: JTagLib, the platform built from the database, memory, PCI.</summary>
	[Collection("Target")]
	public class TargetTests
	{
		/// <summary>
		/// Placing every test in the "Target" collection makes xUnit run them one at a time, since
		/// they share the same singleton target state.
		/// </summary>
		[Fact]
		public void PlatformIsBuiltFromProbeAndDatabase()
		{
			Assert.Equal(new uint[] { 0x0F51 }, JTagLib.Current.GetCpuIds());
			Platform p = Platform.Current;
			Assert.Equal(PlatformStatus.SUCCESS, p.Status);
			Assert.Equal(1, p.Count);
			Assert.Equal(new[] { 2 }, p.CoresPerNode);
			Core c0 = p[0, 0], c1 = p[0, 1];
			// Core masks are one bit per core: core 0 gets 1 and core 1 gets 2.
			Assert.Equal(1ul, c0.CoreMask);
			Assert.Equal(2ul, c1.CoreMask);
			Register rip = c0.RegisterArray.RegByID("10000000009");
			Assert.NotNull(rip);
			Assert.NotNull(c0.RegisterArray.RegByID("20000000000").GetRegisterField("CR0_PE"));
			Assert.NotNull(c0.CacheArray.CacheArrayByID(1));
			Assert.NotEmpty(DataStore.PCIHeader0);
			Assert.NotEmpty(DataStore.PCIHeader1);
			Assert.NotEmpty(DataStore.Device11001022);
			Assert.NotEmpty(DataStore.Device11031022);

			// The platform-wide list adds the HT device registers to a copy on each call.
			int own = p.RegisterArray.Registers.Count;
			int all = Platform.GetRegisterList(0, 0, REG_DEPENDENT.PLATFORM_BASED).Count;
			Assert.True(all > own);
			// Repeating the call gives the same count, so extra registers do not pile up across
			// calls.
			Assert.Equal(all, Platform.GetRegisterList(0, 0, REG_DEPENDENT.PLATFORM_BASED).Count);
			Assert.Equal(own, p.RegisterArray.Registers.Count);
		}

		[Fact]
		public void UnknownCpuIdAddsTemporaryRecord()
		{
			// 0x00A5 has no database record, so a temporary record is named from the ID in hex.
			DataStore store = DataStore.Create(new uint[] { 0x0F51, 0x00A5 });
			Assert.Equal(2, store.CPUArrayRecs.Length);
			Assert.Equal(80501, store.CPUArrayRecs[0].RevKey);
			Assert.Equal("Unknown CPU (A5)", store.CPUArrayRecs[1].ProcName);
			Assert.True(store.CacheArrayRecs.Length > 0);
		}

		[Fact]
		public void RegisterWriteReadsBack()
		{
			Register rax = Platform.Current[0, 1].RegisterArray.RegByID("10000000000");
			rax.Value = 0x1122334455667788;
			Assert.True(rax.WriteTarget());
			// Clearing Value first means the assertion can only pass if ReadTarget refilled it.
			rax.Value = 0;
			Assert.True(rax.ReadTarget());
			Assert.Equal(0x1122334455667788ul, rax.Value);
		}

		[Fact]
		public void MemoryWrittenReadsBack()
		{
			Core core = Platform.Current[0, 0];
			byte[] data = { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
			MemoryAccess w = new MemoryAccess(core, 0x200000ul, 0ul);
			Assert.Equal(MEM_WARNING_CODE.ACCESS_OK, w.WriteTarget(data));
			// A fresh MemoryAccess has no buffer from the write, so GetMemBytes returns what
			// ReadTarget fetched.
			MemoryAccess r = new MemoryAccess(core, 0x200000ul, 0ul);
			Assert.Equal(MEM_WARNING_CODE.ACCESS_OK, r.ReadTarget((uint)data.Length));
			Assert.Equal(data, r.GetMemBytes());
		}

		[Fact]
		public void PciConfigurationOfHtFunctionReadsVendor()
		{
			ulong value = 0;
			Assert.True(new PCIDeviceFactory().BusScan(1, 0, 0x18, 0, false, 0, ref value));
			// Only the low 32 bits are compared. An empty slot such as device 0x1F reads as all
			// ones.
			Assert.Equal(0x11001022ul, value & 0xFFFFFFFF);
			Assert.True(new PCIDeviceFactory().BusScan(1, 0, 0x1F, 0, false, 0, ref value));
			Assert.Equal(0xFFFFFFFFul, value & 0xFFFFFFFF);
		}

		[Fact]
		public void DBReqHaltsAndResumeRuns()
		{
			ulong all = JTagLib.Current.AllCPUs;
			// Resuming first puts the cores in a known running state whatever earlier tests left,
			// so DBReady starts out clear.
			Assert.True(JTagOperation.MiscFunction(all, MISC_FUNCTION.RESUME));
			Assert.False(JTagOperation.IsDBReadyAssertedAll(true));
			Assert.True(JTagOperation.AssertDBReqAll(true));
			Assert.True(JTagOperation.IsDBReadyAssertedAll(true));
			Assert.True(JTagOperation.GetDBReqAsserted(all));
		}

		[Fact]
		public void BatchWriteThenReadRoundTrips()
		{
			ArrayList batch = new ArrayList();
			batch.Add(new BatchElement { CPUMask = 1, Address = 0xC0000081, Value = 0xABCD, AddrType = 3, OpType = 1, sizeInBits = 64 });
			// The read element targets the same address as the write before it, and the batch runs
			// them in list order.
			batch.Add(new BatchElement { CPUMask = 1, Address = 0xC0000081, AddrType = 3, OpType = 0, sizeInBits = 64 });
			BatchElement[] done = JTagLib.Current.HDT_DoBatch(batch);
			Assert.Equal(0, done[0].Result);
			Assert.Equal(0xABCDul, done[1].Value);
		}
	}
}
