using System;
using System.Collections;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Functions.Memory
{
	/// <summary>
	/// A chunk of target memory that can be disassembled into InstructionNode objects; subclasses
	/// provide the memory access.
	/// </summary>
	[Serializable]
	public abstract class DisasmDataObj
	{ protected	ArrayList			m_disasmInstrList = null;	// Instr Node ID's created from the mem chunk for this MDO.
		/// <summary>
		/// Not serialized, so after deserialization this field is null until the core setter is
		/// called.
		/// </summary>
		[NonSerialized] protected	LANLETRA.HDT.Functions.PCB.Core	m_core				= Platform.Current[0,0];
		protected	UInt64 		m_start_address		= UInt64.MaxValue;
		protected	UInt32		m_num_bytes			= 0;


		
		//=====	Default Constructor
		public DisasmDataObj()
		{}	// END Default Constructor
		//==========================================

	
		//	The setter is public because some object
		//		  using layer upon this class need to call the property.
		public LANLETRA.HDT.Functions.PCB.Core core
		{
			set{m_core = value;}
			get{return m_core;}
		}

		//	Start address of this chunk of mem
		public UInt64	StartAddress
	{
		get{return m_start_address;}
	}

		//	Size of this chunk of mem
		public virtual UInt32 NumOfBytes
		{
			get{ return m_num_bytes;}
		}

		
		/// <summary>
		/// Setting the list links each InstructionNode in it back to this object; other entries are
		/// left as they are.
		/// </summary>
		public ArrayList DisasmInstrList
		{
			get { return m_disasmInstrList; }
			set
			{
				m_disasmInstrList = value;
				if(m_disasmInstrList == null)
				{
					return;
				}
				for(int idx = 0; idx < m_disasmInstrList.Count; idx++)
				{
					if(m_disasmInstrList[idx] is InstructionNode)
					{	// Assign this object to the InstructionNode objects.
						((InstructionNode)(m_disasmInstrList[idx])).DisasmDataObj = this;
					}
				}
			}
		}

		public virtual ArrayList GenerateDisasmInstructions(CODE_SIZE codeSize, UInt32 offset)
		{
			if(m_disasmInstrList == null)
					m_disasmInstrList = new ArrayList();
			else
			{
				m_disasmInstrList.Clear();
			}
 			// offset must not exceed m_num_bytes, or the unsigned subtraction wraps around to a
 			// huge count.
 			this.DisassembleMemChunck(offset, codeSize, (UInt32)(m_num_bytes - offset));
		    return m_disasmInstrList;
		}

		public virtual ArrayList GenerateDisasmInstructions(int instrIdx, CODE_SIZE codeSize)
		{
			UInt32		nextOffset	= this.PreDisasmSetup(instrIdx);
			this.DisassembleMemChunck(nextOffset, codeSize, (UInt32)(m_num_bytes - nextOffset));
			return m_disasmInstrList;
		}

		protected UInt32 PreDisasmSetup(int instrIdx)
		{
			// A positive index is rejected when the list is empty or the index is past its end;
			// index 0 is always allowed.
			if(((instrIdx > 0) && ((m_disasmInstrList == null) || (m_disasmInstrList.Count < 1)))
				||((m_disasmInstrList != null) && (instrIdx > 0) && (instrIdx >= m_disasmInstrList.Count)))
			{
				throw new System.ApplicationException("LANLETRA.HDT.Functions.Memory.MemDisasmObj.PreDisasmSetup():\n Invalid parameter 1 value (instrIdx)");
			}
			UInt32	nextOffset = 0;
			if(m_disasmInstrList == null)
			{
				m_disasmInstrList = new ArrayList();
			}
			// Nodes from instrIdx onward are dropped and disassembly restarts at that node's
			// offset; e.g. index 3 in a list of 10 keeps 0 to 2.
			if(instrIdx < m_disasmInstrList.Count)
			{	// Get the sequencer offset for the nextOffset chunk to disassemble.
				nextOffset = ((InstructionNode)m_disasmInstrList[instrIdx]).Offset;
				// Remove the old nodes...
				m_disasmInstrList.RemoveRange(instrIdx, m_disasmInstrList.Count - instrIdx);
			}
			return nextOffset;
		}

		protected	void 			DisassembleMemChunck(UInt32 offset, CODE_SIZE codeSize, UInt32 numBytes)
		{
			InstructionNode	newInstuctionNode;
			UInt32		nextOffset	= offset;

			// The limit is inclusive, so an instruction may start exactly numBytes past offset, as
			// long as it is still inside the chunk.
			while((nextOffset < m_num_bytes) && ((nextOffset - offset) <= numBytes))		// There is another instruction to disassemble
			{
				newInstuctionNode = new InstructionNode(this, nextOffset, codeSize);
				// A zero-length decode would never advance the offset, so disassembly stops there
				// and keeps the nodes already added.
				if(newInstuctionNode.OpCodesSize < 1)
				{	// Problem!!!
					return ;
				}
				nextOffset += (UInt32)(newInstuctionNode.OpCodesSize);
				m_disasmInstrList.Add(newInstuctionNode);
			}

			return ;

		
		}	// END Method DisassembleMemChunck	
		//
		//==========================================

		//==========================================
		//	Abstract Methods:
		//==========================================
		public		abstract	UInt64		PhysicalAddress(UInt32 offset);
		public		abstract	byte[]		GetMemBytes(UInt32 offset, UInt32 numBytes);
		public		abstract	byte		GetMemByte(UInt32 offset);
		//
		public		abstract	UInt32		SetMemBytes(UInt32 offset, byte[] memBytes, bool setDirty);
		public		abstract	UInt32		SetMemByte(UInt32 offset, byte memByte);
		//
		public		abstract	bool		ReadTarget();
		public		abstract	bool		WriteTarget();
		public		abstract	VALUE_STATUS		GetDataState(UInt32 offset, UInt32 numBytes);


	}
}
