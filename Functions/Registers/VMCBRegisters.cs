using System.Collections;

using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Memory;

namespace LANLETRA.HDT.Functions.Registers
{
	/// <summary>
	/// Provides access to the VMCB registers.
	/// </summary>
	public class VMCBRegisters
	{
		/// <summary>The number of bytes of target memory to access.</summary>
		private const uint NumBytes = 1024*4;

		private ArrayList m_registers;
		private Register m_baseRegister;
		private Core m_core;
		private MemoryAccess m_memObj;

		/// <summary>
		/// The write delegate.  Client should set one.
		/// </summary>
		public event VMCBRegistersWriteDelegate OnRegisterWrite;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="core">The target core.</param>
		public VMCBRegisters(Core core)
		{
			m_core = core;

			ArrayList regs = core.RegisterArray.RegistersByClass(REG_CLASS.VMCB_REGISTER);
			// This register holds the physical base address of the block; every field offset is
			// taken relative to its value when the memory is read.
			m_baseRegister = core.RegisterArray.RegByID("200000004B8"); 

			m_registers = new ArrayList();
			VMCBRegister vmcbReg;

			// Parse the register
			foreach (Register reg in regs)
			{
				// Each field is copied into a VMCBRegister that holds its value locally, so edits
				// stay off the target until WriteTarget.
				vmcbReg = new VMCBRegister(reg.ID, reg.Name, reg.Address, reg.ValueSizeInBits);
				m_registers.Add(vmcbReg);
			}

			m_memObj = null;
		}

		/// <summary>
		/// Creates the memory read wrapper.
		/// </summary>
		/// <returns>A Memory access wrapper.</returns>
		private MemoryAccess ReadMemory()
		{
			MemoryInputs mi = new MemoryInputs(m_core);
			mi.AddressType = ADDRESS_TYPE.PHYSICAL;
			mi.NumBytes = NumBytes;
			// The window starts at the base register's current value, so the base register must be
			// read before this call, as ReadTarget does.
			mi.SegmentOffset = m_baseRegister.Value;
			MemoryAccess memObj = new MemoryAccess(mi);

			memObj.ReadTarget(NumBytes);
			return memObj;
		}

		/// <summary>
		/// Loads the registers with data and dirty state from the target
		/// </summary>
		/// <returns>Success.</returns>
		public bool ReadTarget()
		{

			// If reading the base register fails, memory is not touched and the cached image is
			// left as it was.
			bool read = m_baseRegister.ReadTarget();
			if (read)
			{
				m_memObj = ReadMemory();
				if (m_memObj.WarningCode == MEM_WARNING_CODE.ACCESS_OK)
				{
					UpdateRegisters(m_memObj);
				} else {
					Logger.log.Error(m_memObj.ErrorMessage);
					read = false;
				}
			}
			return read;
		}


		/// <summary>
		/// WriteTarget()
		/// Method to Write to the Target after dirty check is done
		/// </summary>
		/// <returns>True if succeeeded.</returns>
		public bool WriteTarget()
		{
			// Write to the target
			bool write = false;	// success.
			// Without a prior successful ReadTarget there is no memory image to patch, so nothing
			// is written and false is returned.
			if (m_memObj != null)
			{
				ApplyRegisters(m_memObj);

				if (m_memObj.WriteTarget() == MEM_WARNING_CODE.ACCESS_OK)
				{
					write = true;

					// Find the dirty registers.
					ArrayList dirtyRegs = new ArrayList();
					// Dirty registers are gathered before the re-read, because UpdateRegisters
					// resets their state from the target.
					foreach (VMCBRegister vmcbReg in m_registers)
					{
						if (vmcbReg.DataState == VALUE_STATUS.DIRTY)
						{
							dirtyRegs.Add(vmcbReg);
						}
					}

					// Reread the memory to update the states.
					m_memObj = ReadMemory();
					// A failed re-read is only logged; the write already succeeded, so the result
					// stays true.
					if (m_memObj.WarningCode == MEM_WARNING_CODE.ACCESS_OK)
					{
						UpdateRegisters(m_memObj);
					} else {
						Logger.log.Error(m_memObj.ErrorMessage);
					}

					// Call the client handler.
					if (OnRegisterWrite != null)
					{
						// Handlers are called once per written register, after states are
						// refreshed.
						foreach (VMCBRegister vmcbReg in dirtyRegs)
						{
							OnRegisterWrite(vmcbReg);
						}
					}

				} else {
					Logger.log.Error(m_memObj.ErrorMessage);
				}
			}

			return write;
		}

		/// <summary>
		/// Updates the registers with data and status from the target memory.
		/// </summary>
		/// <param name="memObj">The target memory.</param>
		private void UpdateRegisters(MemoryAccess memObj)
		{
			foreach (VMCBRegister vmcbReg in m_registers)
			{
				vmcbReg.UpdateRegister(memObj);
			}
		}

		private void ApplyRegisters(MemoryAccess memObj)
		{
			uint addr;
			int size;
			byte[] updateData;
			
			foreach (VMCBRegister vmcbReg in m_registers)
			{
				if (vmcbReg.DataState == VALUE_STATUS.DIRTY)
				{
					addr = (uint)vmcbReg.Address;
					// Sizes are whole bytes; a 12-bit field gives size 1 and its top bits are not
					// written.
					size = vmcbReg.ValueSizeInBits/8;
					updateData = HDTUtilities.ConvertUlongToByteArray(vmcbReg.Value);
					for ( uint i = 0; i < size; i++ )
					{
						// Bytes are laid in increasing address order from updateData, so the byte
						// order matches ConvertUlongToByteArray.
						memObj.SetMemByte(addr + i, updateData[i]);
					}
				}
			}
		}


		/// <summary>
		/// GetRegByID()
		/// Get a single register from within this group by ID.
		/// Need to read the target first.
		/// </summary>
		/// <param name="regID">The register identification.</param>
		/// <returns>The target register.</returns>
		public VMCBRegister GetRegByID(string regID)
		{			
			VMCBRegister reg;
			foreach (VMCBRegister vmcbReg in m_registers)
			{
				if (vmcbReg.ID == regID)
				{
					reg = vmcbReg;
					return reg;
				}
			}
			return null;
		}
	}
}
