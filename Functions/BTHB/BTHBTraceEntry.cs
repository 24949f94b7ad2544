/*
 * Decodes one trace entry, made of two 12-byte halves stored in one or two MemDisasmObj buffers,
 * and formats it as tab-separated text rows. The low half starts at the entry's data offset and
 * the high half starts 12 bytes later. Each half is read from the second buffer instead of the
 * first once its start reaches the first buffer's NumOfBytes and a second buffer is present. Every
 * field property reads its half again on each access and unpacks little-endian addresses,
 * selectors and flag bits. Each one has an XOR_ twin that decodes the same bits from GetXORBytes.
 * The tag passed to the constructor, not the bytes, selects the comment text, the line count and
 * the ToString layout.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions.Memory;

namespace LANLETRA.HDT.Functions.BTHB
{
	/// <summary>
	/// An instance keeps only where its bytes live (the buffer list and the offset), so each value
	/// reflects what GetMemBytes returns at the moment a property is read.
	/// </summary>
	[Serializable]
	public class BTHBTraceEntry
	{
		public bool flagPG = false;
		public bool flagPE = false;
		public bool flagD  = false;
		public bool flagVM = false;
		public bool flagSM = false;
		public bool flagSU = false;
		public bool flagL  = false;
		public bool flagLMA= false;
		public bool flagREX= false;

		/// <summary>
		/// Record type given by the caller. Values 0 to 15 get a comment and a ToString layout; any
		/// other value gets an empty comment and an empty string.
		/// </summary>
		protected int m_Tag;

		protected string m_Comments;
		/// <summary>
		/// Slot 0 is the first buffer and slot 1 a continuation buffer or null. The half readers
		/// index slot 1 only after the offset test against slot 0's NumOfBytes has passed.
		/// </summary>
		public ArrayList m_memObjList;

		/// <summary>
		/// Start of the low half, counted from the start of the first buffer. Offsets at or beyond
		/// that buffer's NumOfBytes are mapped into the second buffer by subtracting that size.
		/// </summary>
		protected int m_dataOffset;

		/// <summary>
		/// how many lines should this entry take in the Htm file.
		/// </summary>
		protected int m_numLines = 1;

		protected int m_lineNumber;
		/// <summary>
		/// Printed as the first field of each ToString row.
		/// </summary>
		protected ulong m_offsetFromBase;

		// timestamp
		protected bool  m_timeStampExists = false;
		/// <summary>
		/// Stays 0 unless assigned through TimeStamp. ToString prints it whatever TimeStampExists
		/// holds.
		/// </summary>
		protected ulong m_timeStamp = 0;

		/// <summary>
		/// Length of each half. The high half begins this many bytes after the low half, so one
		/// entry spans 24 bytes.
		/// </summary>
		public static int NUM_BYTES_PER_ENTRY = 12;

		public static byte IDTR_REG_ENCODING = 0;
		public static byte GDTR_REG_ENCODING = 1;
		public static byte LDTR_REG_ENCODING = 2;
		public static byte CR3_REG_ENCODING = 3;

		/// <summary>
		/// Initializes a new instance of the BTHBTraceEntry class.
		/// </summary>
		public BTHBTraceEntry(int tag, ArrayList memObjList, int offset, ulong offsetFromBase, int lineNumber)
		{
			// No bytes are read here. The buffers are touched only when a field property or
			// ToString is used.
			m_Tag = tag;

			m_memObjList = memObjList;

			m_dataOffset = offset;

			m_lineNumber = lineNumber;

			m_offsetFromBase = offsetFromBase;

			//determine number of lines the entry should take
			if (tag == 3 || tag == 4 || tag == 6 || tag==11)//HEX89 - Breakpoint
				m_numLines = 2;

			// The two-line tags set above (3, 4, 6 and 11) are exactly the ones for which ToString
			// writes a second row from the high half. Tags 0xc to 0xf share the text "Reserved",
			// and any other value gets an empty comment.
			if (tag == 0)
				m_Comments = "Trace Start";
			else if ( tag == 1)
				m_Comments = "Conditional Branch Bit Map";
			else if ( tag == 2)
				m_Comments = "JMP, CALL, RET, SYSCALL, or SYSRET";
			else if ( tag == 3)
				m_Comments = "Instruction Breakpoint, Exceptions";
			else if ( tag == 4)
				m_Comments = "INTR, NMI, INT, INTO, BOUND, or INT3";
			else if ( tag == 5)
				m_Comments = "IRET";
			else if ( tag == 6)
				m_Comments = "System Management Interrupt";
			else if ( tag == 7)
				m_Comments = "RSM";
			else if ( tag == 8)
				m_Comments = "Register Load";
			else if ( tag == 9)
				m_Comments = "User Supplied Trace Message";
			else if ( tag == 10)
				m_Comments = "Time Stamp Counter (63:00)";
			else if ( tag==11) //HEX89 - Breakpoint
				m_Comments = "Data Breakpoints";
			else if ( tag == 0xc)
				m_Comments = "Reserved";
			else if ( tag == 0xd)
				m_Comments = "Reserved";
			else if ( tag == 0xe)
				m_Comments = "Reserved";
			else if ( tag == 0xf)
				m_Comments = "Reserved";
			else
				m_Comments = "";
		}

		/// <summary>
		/// Gets the tag Value of the tag in the trace entry.
		/// </summary>
		/// <value>The tag.</value>
		public int Tag
		{
			get
			{
				// Returns the constructor's value; it is not decoded from the entry bytes, unlike
				// XOR_Tag.
				return m_Tag;
			}
		}

		public int XOR_Tag
		{
			get
			{
				// Upper nibble of byte 11 of the XOR low half. For byte 11 = 0x2B this gives 2,
				// while the low nibble 0xB holds the bits the PG, PE, D and VM properties test.
				return( XOR_EntryLow[11] >> 4);
			}
		}

		/// <summary>
		/// Get the comments of the trace entry.
		/// </summary>
		/// <value>The comment.</value>
		public string Comment
		{
			get
			{
				return m_Comments;
			}
		}

		/// <summary>
		/// Line Number in the displayed text, ie, the number of lines of text below it in htm file.
		/// </summary>
		/// <value>The line number.</value>
		public int LineNumber
		{
			get
			{
				return( m_lineNumber );
			}
			set
			{
				m_lineNumber = value;
			}
		}

		public ulong OffsetFromBase
		{
			get
			{
				return m_offsetFromBase;
			}
		}

		
		public byte[] EntryHigh
		{
			get 
			{
				// The preallocated array is replaced by whichever GetMemBytes result is taken.
				// With NumOfBytes 0x100 and offset 0xF4, 0xF4 + 0xC = 0x100 passes the test, so
				// the high half is read from offset 0 of the second buffer.
				byte[] high = new byte[ NUM_BYTES_PER_ENTRY ];
				if ( ( m_dataOffset + NUM_BYTES_PER_ENTRY >= ( m_memObjList[0] as MemDisasmObj).NumOfBytes ) && ( m_memObjList[1] != null ) )
					high = (m_memObjList[1] as MemDisasmObj).GetMemBytes( (uint)( m_dataOffset + NUM_BYTES_PER_ENTRY ) - (m_memObjList[0] as MemDisasmObj).NumOfBytes, (uint)NUM_BYTES_PER_ENTRY );
				else 
					high = (m_memObjList[0] as MemDisasmObj).GetMemBytes( (uint)( m_dataOffset + NUM_BYTES_PER_ENTRY ), (uint)NUM_BYTES_PER_ENTRY );

				return high;
			}
		}

		public byte[] XOR_EntryHigh
		{
			get 
			{
				byte[] high = new byte[ NUM_BYTES_PER_ENTRY ];
				// Same buffer choice as EntryHigh, but the bytes come from GetXORBytes. Every XOR_
				// property decodes its field from this half or from XOR_EntryLow.
				if ( ( m_dataOffset + NUM_BYTES_PER_ENTRY >= ( m_memObjList[0] as MemDisasmObj).NumOfBytes ) && ( m_memObjList[1] != null ) )
					high = (m_memObjList[1] as MemDisasmObj).GetXORBytes( (uint)( m_dataOffset + NUM_BYTES_PER_ENTRY ) - (m_memObjList[0] as MemDisasmObj).NumOfBytes, (uint)NUM_BYTES_PER_ENTRY );
				else 
					high = (m_memObjList[0] as MemDisasmObj).GetXORBytes( (uint)( m_dataOffset + NUM_BYTES_PER_ENTRY ), (uint)NUM_BYTES_PER_ENTRY );

				return high;
			}
		}
		

		public byte[] EntryLow
		{
			get 
			{
				byte[] low = new byte[ NUM_BYTES_PER_ENTRY ];
				// The low half switches buffers only when its own start reaches the first buffer's
				// size. For example, offset 0x104 with NumOfBytes 0x100 reads from offset 4 of the
				// second buffer. When slot 1 is null, the first buffer is read at the raw offset.
				if ( ( m_dataOffset + 0 ) >= ( m_memObjList[0] as MemDisasmObj ).NumOfBytes && m_memObjList[1] != null )
					low = (m_memObjList[1] as MemDisasmObj).GetMemBytes( (uint)m_dataOffset - (m_memObjList[0] as MemDisasmObj).NumOfBytes, (uint)NUM_BYTES_PER_ENTRY );
				else
					low = (m_memObjList[0] as MemDisasmObj).GetMemBytes( (uint)m_dataOffset, (uint)NUM_BYTES_PER_ENTRY );

				return low;
			}
		}
		

		public byte[] XOR_EntryLow
		{
			get 
			{
				byte[] low = new byte[ NUM_BYTES_PER_ENTRY ];
				// Same buffer choice as EntryLow, reading through GetXORBytes.
				if ( ( m_dataOffset + 0 ) >= ( m_memObjList[0] as MemDisasmObj ).NumOfBytes && m_memObjList[1] != null )
					low = (m_memObjList[1] as MemDisasmObj).GetXORBytes( (uint)m_dataOffset - (m_memObjList[0] as MemDisasmObj).NumOfBytes, (uint)NUM_BYTES_PER_ENTRY );
				else
					low = (m_memObjList[0] as MemDisasmObj).GetXORBytes( (uint)m_dataOffset, (uint)NUM_BYTES_PER_ENTRY );

				return low;
			}
		}
		public bool TimeStampExists
		{
			get
			{
				// Nothing in this class reads this flag; it is kept only for callers.
				return m_timeStampExists;
			}
			set
			{
				m_timeStampExists = value;
			}
		}
		public UInt64 TimeStamp
		{
			get
			{
				return m_timeStamp;
			}
			set
			{
				m_timeStamp = value;
			}
		}

		public UInt64 FirstLineAddress
		{
			get
			{
				UInt64 firstLineAddress = 0;
		
				byte[] b = EntryLow;
				// Bytes 0 to 7 of the low half are assembled little-endian, so bytes 00 10 00 00
				// 00 00 00 00 give 0x1000. Each access calls EntryLow, which reads the buffer
				// again.
				firstLineAddress = ((UInt64)b[0] + ((UInt64)b[1] << 8) + ((UInt64)b[2] << 16) + ((UInt64)b[3] << 24) + 
					((UInt64)b[4] << 32) + ((UInt64)b[5] << 40) + ((UInt64)b[6] << 48) + ((( UInt64 )b[7]) << 56));

				return firstLineAddress;
			}
		}

		public UInt64 XOR_FirstLineAddress
		{
			get
			{
				UInt64 firstLineAddress = 0;
		
				byte[] b = XOR_EntryLow;
				// Same little-endian assembly over the XOR low half.
				firstLineAddress = ((UInt64)b[0] + ((UInt64)b[1] << 8) + ((UInt64)b[2] << 16) + ((UInt64)b[3] << 24) + 
					((UInt64)b[4] << 32) + ((UInt64)b[5] << 40) + ((UInt64)b[6] << 48) + ((( UInt64 )b[7]) << 56));
			
				return firstLineAddress;
			}
		}


		public UInt16 FirstLineSelector
		{
			get
			{
				UInt16 firstLineSelector;
				byte[] b = EntryLow;
				// Bytes 8 and 9 form the selector little-endian: b[8] = 0x10 and b[9] = 0x00 give
				// 0x0010. There is no length check here, so the half must hold at least 10 bytes.
				firstLineSelector = (UInt16)(b[9] << 8);
				firstLineSelector += b[8];

				return firstLineSelector;
			}
		}

		public UInt16 XOR_FirstLineSelector
		{
			get
			{
				UInt16 firstLineSelector;
				byte[] b = XOR_EntryLow;
				firstLineSelector = (UInt16)(b[9] << 8);
				firstLineSelector += b[8];

				return firstLineSelector;
			}
		}

		public UInt64 SecondLineAddress
		{
			get
			{
				UInt64 secondLineAddress = 0;
				byte[] b = EntryHigh;
				// An empty high half yields UInt64.MaxValue instead of an address, which ToString
				// prints as sixteen F digits.
				if ( b.Length > 0 )
				{
					secondLineAddress = ((UInt64)b[0] + ((UInt64)b[1] << 8) + ((UInt64)b[2] << 16) + ((UInt64)b[3] << 24) + 
					((UInt64)b[4] << 32) + ((UInt64)b[5] << 40) + ((UInt64)b[6] << 48) + (((UInt64)b[7]) << 56));
				}
				else 
					secondLineAddress = UInt64.MaxValue;

				return secondLineAddress;
			}
		}
	
		public UInt64 XOR_SecondLineAddress
		{
			get
			{
				UInt64 secondLineAddress = 0;
				byte[] b = XOR_EntryHigh;
				// Same empty-half fallback to UInt64.MaxValue as SecondLineAddress.
				if ( b.Length > 0 )
				{
					secondLineAddress = ((UInt64)b[0] + ((UInt64)b[1] << 8) + 
										((UInt64)b[2] << 16) + ((UInt64)b[3] << 24) + 
										((UInt64)b[4] << 32) + ((UInt64)b[5] << 40) + 
										((UInt64)b[6] << 48) + (((UInt64)b[7]) << 56));
				}
				else	
					secondLineAddress = UInt64.MaxValue;
				
				return secondLineAddress;
			}
		}

		public UInt16 SecondLineSelector
		{
			get
			{
				// 0xffff is kept when the high half comes back empty. Otherwise the value is bytes
				// 8 and 9 little-endian, as for the first line.
				UInt16 secondLineSelector = 0xffff;
				byte[] b = EntryHigh;
				if ( b.Length > 0 )
				{
					secondLineSelector = (UInt16)(b[9] << 8);
					secondLineSelector += b[8];
				}
				return secondLineSelector;
			}
		}

		public UInt16 XOR_SecondLineSelector
		{
			get
			{
				UInt16 secondLineSelector = 0xffff;
				// Same fallback and byte order, read from the XOR high half.
				byte[] b = XOR_EntryHigh;
				if ( b.Length > 0 )
				{
					secondLineSelector = (UInt16)(b[9] << 8);
					secondLineSelector += b[8];
				}
				return secondLineSelector;
			}
		}

		public UInt16 InterruptVector
		{
			get
			{
				// 0xffff is returned when the high half comes back empty. Otherwise the value is
				// byte 10 with bit 0 of byte 11 as bit 8.
				UInt16 interruptVector = 0xffff;
				// For example, b[10] = 0x0E with b[11] = 0x31 gives 0x10E, since only bit 0 of
				// byte 11 is kept.
				byte[] b = EntryHigh;
				if ( b.Length > 0 )
				{
					interruptVector = (UInt16)( ( b[11] & 0x1 ) << 8 );
					interruptVector += b[10];
				}
				return interruptVector;
			}
		}

		public UInt16 XOR_InterruptVector
		{
			get
			{
				// Same 9-bit decoding and 0xffff fallback over the XOR high half.
				UInt16 interruptVector = 0xffff;
				byte[] b = XOR_EntryHigh;
				if ( b.Length > 0 )
				{
					interruptVector = (UInt16)( ( b[11] & 0x1 ) << 8 );
					interruptVector += b[10];
				}
				return interruptVector;
			}
		}

		public byte FirstLineNotUsedField
		{
			get
			{
				// Low three bits of byte 10, so byte 10 = 0xA5 gives 5. ToString prints this field
				// only in the tag 8 row.
				return (byte)(EntryLow[10] & 0x7);
			}
		}

		public byte XOR_FirstLineNotUsedField
		{
			get
			{
				return (byte)(XOR_EntryLow[10] & 0x7);
			}
		}

		public UInt32 PG
		{
			get
			{
				// Byte 11 bits 3, 2, 1 and 0 give PG, PE, D and VM in that order, so byte 11 =
				// 0x2B yields PG 1, PE 0, D 1, VM 1. Each flag returns 0 or 1 as a UInt32, so
				// ToString prints a single digit.
				return (uint)( ( ( EntryLow[11] & 0x8 ) > 0 ) ? 1 : 0 );
			}
		}

		public UInt32 XOR_PG
		{
			get
			{
				// Each XOR_ flag tests the same bit in the XOR low half.
				return (uint)( ( ( XOR_EntryLow[11] & 0x8 ) > 0 ) ? 1 : 0 );
			}
		}

		public UInt32 PE
		{
			get
			{
				return (uint)( ( ( EntryLow[11] & 0x4 ) > 0 ) ? 1 : 0 );
			}
		}

		public UInt32 XOR_PE
		{
			get
			{
				return (uint)( ( ( XOR_EntryLow[11] & 0x4 ) > 0 ) ? 1 : 0 );
			}
		}

		public UInt32 D
		{
			get
			{
				return (uint)( ( ( EntryLow[11] & 0x2 ) > 0 ) ? 1 : 0 );
			}
		}

		public UInt32 XOR_D
		{
			get
			{
				return (uint)( ( ( XOR_EntryLow[11] & 0x2 ) > 0 ) ? 1 : 0 );
			}
		}

		public UInt32 VM
		{
			get
			{
				return (uint)( ( ( EntryLow[11] & 0x1 ) > 0 ) ? 1 : 0 );
			}
		}

		public UInt32 XOR_VM
		{
			get
			{
				return (uint)( ( ( XOR_EntryLow[11] & 0x1 ) > 0 ) ? 1 : 0 );
			}
		}

		public UInt32 SM
		{
			get
			{
				// Byte 10 bits 7 down to 3 give SM, SU, L, LMA and REX. Byte 10 = 0xA5 yields SM
				// 1, SU 0, L 1, LMA 0, REX 0, and its bits 0 to 2 form FirstLineNotUsedField.
				return (uint)( ( ( EntryLow[10] & 0x80 ) > 0 ) ? 1 : 0 );
			}
		}

		public UInt32 XOR_SM
		{
			get
			{
				return (uint)( ( ( XOR_EntryLow[10] & 0x80 ) > 0 ) ? 1 : 0 );
			}
		}

		public UInt32 SU
		{
			get
			{
				return (uint)( ( ( EntryLow[10] & 0x40 ) > 0 ) ? 1 : 0 );
			}
		}

		public UInt32 XOR_SU
		{
			get
			{
				return (uint)( ( ( XOR_EntryLow[10] & 0x40 ) > 0 ) ? 1 : 0 );
			}
		}

		public UInt32 L
		{
			get
			{
				return (uint)( ( ( EntryLow[10] & 0x20 ) > 0 ) ? 1 : 0 );
			}
		}

		public UInt32 XOR_L
		{
			get
			{
				return (uint)( ( ( XOR_EntryLow[10] & 0x20 ) > 0 ) ? 1 : 0 );
			}
		}

		public UInt32 LMA
		{
			get
			{
				return (uint)( ( ( EntryLow[10] & 0x10 ) > 0 ) ? 1 : 0 );
			}
		}

		public UInt32 XOR_LMA
		{
			get
			{
				return (uint)( ( ( XOR_EntryLow[10] & 0x10 ) > 0 ) ? 1 : 0 );
			}
		}

		public UInt32 REX
		{
			get
			{
				return (uint)( ( ( EntryLow[10] & 0x8 ) > 0 ) ? 1 : 0 );
			}
		}

		public UInt32 XOR_REX
		{
			get
			{
				return (uint)( ( ( XOR_EntryLow[10] & 0x8 ) > 0 ) ? 1 : 0 );
			}
		}

		public int NumLines
		{
			get
			{
				// 2 for tags 3, 4, 6 and 11, otherwise 1; fixed at construction.
				return m_numLines;
			}
		}

		public ArrayList MemObjList
		{
			get
			{
				return m_memObjList;
			}
		}

		public int DataOffset
		{
			get
			{
				return m_dataOffset;
			}
		}

		public bool HasSlave
		{
				get 
				{
					// Delegates to the first buffer only. A null list, an empty list or a first
					// item that is not a MemDisasmObj all give false, and slot 1 is never
					// consulted.
					if ( m_memObjList != null )
					{
						if ( m_memObjList.Count > 0 )
						{
							if ( ( m_memObjList[0] as MemDisasmObj) != null )
							return ( m_memObjList[0] as MemDisasmObj).HasSlave;
						}
					}
				return false;
				}
		}
		public override string ToString()
		{
			// The first three fields of each row are offset from base, timestamp and tag in hex.
			// X8 pads to at least eight digits and widens for larger 64-bit values. On the first
			// row the nine flags, a spare field, the selector and the address keep fixed
			// positions, so whenever the address is printed it is the fifteenth field.
			string result = "" ;
			
			int tag = this.Tag;

			if ( tag == 0 )
			{
				// Eleven empty fields stand in for the nine flags, the spare field and the
				// selector, which this tag does not show.
				result += this.OffsetFromBase.ToString("X8") + "\t";
				result += this.TimeStamp.ToString("X8") + "\t";
				result += tag.ToString("X") + "\t";

				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";

				result += this.FirstLineAddress.ToString("X8") + "\t";
				result += this.Comment + Environment.NewLine;
			}
			else if ( tag == 1 )
			{
				// Flags are printed, but the spare field and the selector are left empty before
				// the address.
				result += this.OffsetFromBase.ToString("X8") + "\t";
				result += this.TimeStamp.ToString("X8") + "\t";
				result += tag.ToString("X") + "\t";

				// Add the flags
				result += this.PG + "\t";
				result += this.PE + "\t";
				result += this.D + "\t";
				result += this.VM + "\t";
				result += this.SM + "\t";
				result += this.SU + "\t";
				result += this.L + "\t";
				result += this.LMA + "\t";
				result += this.REX + "\t";

				result += "\t";
				result += "\t";

				result += this.FirstLineAddress.ToString("X8") + "\t";
				result += this.Comment + Environment.NewLine;
			}
			else if ( tag == 2 )
			{
				// Standard single-row layout: flags, an empty spare field, then selector, address
				// and comment.
				result += this.OffsetFromBase.ToString("X8") + "\t";
				result += this.TimeStamp.ToString("X8") + "\t";
				result += tag.ToString("X") + "\t";

				// Add the flags
				result += this.PG + "\t";
				result += this.PE + "\t";
				result += this.D + "\t";
				result += this.VM + "\t";
				result += this.SM + "\t";
				result += this.SU + "\t";
				result += this.L + "\t";
				result += this.LMA + "\t";
				result += this.REX + "\t";

				result += "\t";
				
				result += this.FirstLineSelector.ToString("X4") + "\t";
				result += this.FirstLineAddress.ToString("X8") + "\t";
				result += this.Comment + Environment.NewLine;
			}
			else if ( tag == 3 )
			{
				result += this.OffsetFromBase.ToString("X8") + "\t";
				result += this.TimeStamp.ToString("X8") + "\t";
				result += tag.ToString("X") + "\t";

				// Add the flags
				result += this.PG + "\t";
				result += this.PE + "\t";
				result += this.D + "\t";
				result += this.VM + "\t";
				result += this.SM + "\t";
				result += this.SU + "\t";
				result += this.L + "\t";
				result += this.LMA + "\t";
				result += this.REX + "\t";

				result += "\t";
				
				result += this.FirstLineSelector.ToString("X4") + "\t";
				result += this.FirstLineAddress.ToString("X8") + "\t";
				result += this.Comment + Environment.NewLine;

				// The second row starts on a new line with empty fields. It prints the interrupt
				// vector, then the selector and address from the high half, which fall back to
				// 0xffff and UInt64.MaxValue when that half is empty.
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";

				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";

				// The 9-bit vector is padded to eight digits, so 0x10E prints as 0000010E.
				result += this.InterruptVector.ToString("X8") + "\t";

				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";

				result += this.SecondLineSelector.ToString("X4") + "\t";
				result += this.SecondLineAddress.ToString("X8") + "\t";
				result += Environment.NewLine;
			}
			else if ( tag == 4 )
			{
				// Same two-row layout as tag 3; only the comment text differs.
				result += this.OffsetFromBase.ToString("X8") + "\t";
				result += this.TimeStamp.ToString("X8") + "\t";
				result += tag.ToString("X") + "\t";

				// Add the flags
				result += this.PG + "\t";
				result += this.PE + "\t";
				result += this.D + "\t";
				result += this.VM + "\t";
				result += this.SM + "\t";
				result += this.SU + "\t";
				result += this.L + "\t";
				result += this.LMA + "\t";
				result += this.REX + "\t";

				result += "\t";
				
				result += this.FirstLineSelector.ToString("X4") + "\t";
				result += this.FirstLineAddress.ToString("X8") + "\t";
				result += this.Comment + Environment.NewLine;

				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";

				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";

				result += this.InterruptVector.ToString("X8") + "\t";

				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";

				result += this.SecondLineSelector.ToString("X4") + "\t";
				result += this.SecondLineAddress.ToString("X8") + "\t";
				result += Environment.NewLine;
			}
			else if ( tag == 5 )
			{
				// Tags 5, 7 and 9 use the same single-row layout as tag 2.
				result += this.OffsetFromBase.ToString("X8") + "\t";
				result += this.TimeStamp.ToString("X8") + "\t";
				result += tag.ToString("X") + "\t";

				// Add the flags
				result += this.PG + "\t";
				result += this.PE + "\t";
				result += this.D + "\t";
				result += this.VM + "\t";
				result += this.SM + "\t";
				result += this.SU + "\t";
				result += this.L + "\t";
				result += this.LMA + "\t";
				result += this.REX + "\t";

				result += "\t";
				
				result += this.FirstLineSelector.ToString("X4") + "\t";
				result += this.FirstLineAddress.ToString("X8") + "\t";
				result += this.Comment + Environment.NewLine;
			}
			else if ( tag == 6 )
			{
				result += this.OffsetFromBase.ToString("X8") + "\t";
				result += this.TimeStamp.ToString("X8") + "\t";
				result += tag.ToString("X") + "\t";

				// Add the flags
				result += this.PG + "\t";
				result += this.PE + "\t";
				result += this.D + "\t";
				result += this.VM + "\t";
				result += this.SM + "\t";
				result += this.SU + "\t";
				result += this.L + "\t";
				result += this.LMA + "\t";
				result += this.REX + "\t";

				result += "\t";
				
				result += this.FirstLineSelector.ToString("X4") + "\t";
				result += this.FirstLineAddress.ToString("X8") + "\t";
				result += this.Comment + Environment.NewLine;

				// This second row carries no interrupt vector. Seventeen empty fields precede the
				// high-half selector and address.
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";

				result += this.SecondLineSelector.ToString("X4") + "\t";
				result += this.SecondLineAddress.ToString("X8") + "\t";
				result += Environment.NewLine;
			}
			else if ( tag == 7 )
			{
				result += this.OffsetFromBase.ToString("X8") + "\t";
				result += this.TimeStamp.ToString("X8") + "\t";
				result += tag.ToString("X") + "\t";

				// Add the flags
				result += this.PG + "\t";
				result += this.PE + "\t";
				result += this.D + "\t";
				result += this.VM + "\t";
				result += this.SM + "\t";
				result += this.SU + "\t";
				result += this.L + "\t";
				result += this.LMA + "\t";
				result += this.REX + "\t";

				result += "\t";
				
				result += this.FirstLineSelector.ToString("X4") + "\t";
				result += this.FirstLineAddress.ToString("X8") + "\t";
				result += this.Comment + Environment.NewLine;
			}
			else if ( tag == 8 )
			{
				result += this.OffsetFromBase.ToString("X8") + "\t";
				result += this.TimeStamp.ToString("X8") + "\t";
				result += tag.ToString("X") + "\t";

				// Add the flags
				result += this.PG + "\t";
				result += this.PE + "\t";
				result += this.D + "\t";
				result += this.VM + "\t";
				result += this.SM + "\t";
				result += this.SU + "\t";
				result += this.L + "\t";
				result += this.LMA + "\t";
				result += this.REX + "\t";

				// Only tag 8 fills the spare field, with bits 0 to 2 of byte 10 printed as four
				// hex digits.
				result += this.FirstLineNotUsedField.ToString("X4") + "\t";
				result += this.FirstLineSelector.ToString("X4") + "\t";
				result += this.FirstLineAddress.ToString("X8") + "\t";
				result += this.Comment + Environment.NewLine;
			}
			else if ( tag == 9 )
			{
				result += this.OffsetFromBase.ToString("X8") + "\t";
				result += this.TimeStamp.ToString("X8") + "\t";
				result += tag.ToString("X") + "\t";

				// Add the flags
				result += this.PG + "\t";
				result += this.PE + "\t";
				result += this.D + "\t";
				result += this.VM + "\t";
				result += this.SM + "\t";
				result += this.SU + "\t";
				result += this.L + "\t";
				result += this.LMA + "\t";
				result += this.REX + "\t";

				result += "\t";
				
				result += this.FirstLineSelector.ToString("X4") + "\t";
				result += this.FirstLineAddress.ToString("X8") + "\t";
				result += this.Comment + Environment.NewLine;
			}
			else if ( tag == 10 )
			{
				// Like tag 0, only the address follows the empty flag, spare and selector fields.
				// The 64-bit value printed is bytes 0 to 7 of the low half.
				result += this.OffsetFromBase.ToString("X8") + "\t";
				result += this.TimeStamp.ToString("X8") + "\t";
				result += tag.ToString("X") + "\t";

				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";

				result += this.FirstLineAddress.ToString("X8") + "\t";
				result += this.Comment + Environment.NewLine;
			}
			else if ( tag == 11 ) //HEX89 - Breakpoint
			{
				result += this.OffsetFromBase.ToString("X8") + "\t";
				result += this.TimeStamp.ToString("X8") + "\t";
				result += tag.ToString("X") + "\t";

				// Add the flags
				result += this.PG + "\t";
				result += this.PE + "\t";
				result += this.D + "\t";
				result += this.VM + "\t";
				result += this.SM + "\t";
				result += this.SU + "\t";
				result += this.L + "\t";
				result += this.LMA + "\t";
				result += this.REX + "\t";

				result += "\t";
				
				result += this.FirstLineSelector.ToString("X4") + "\t";
				result += this.FirstLineAddress.ToString("X8") + "\t";
				result += this.Comment + Environment.NewLine;

				// As for tag 6, seventeen empty fields lead to the high-half selector and address,
				// with no interrupt vector.
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";

				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";

				result += "\t";

				result += "\t";
				result += "\t";
				result += "\t";
				result += "\t";

				result += "\t";
				result += "\t";

				result += this.SecondLineSelector.ToString("X4") + "\t";
				result += this.SecondLineAddress.ToString("X8") + "\t";
				result += Environment.NewLine;
			}
			else if ( tag == 12 ) //HEX89 - Reserved
			{
				// Reserved tags 12 to 15 print only the three leading fields and the comment, so
				// their entry bytes are never read.
				result += this.OffsetFromBase.ToString("X8") + "\t";
				result += this.TimeStamp.ToString("X8") + "\t";
				result += tag.ToString("X") + "\t";

				result += this.Comment + Environment.NewLine;
			}
			else if ( tag == 13 ) //HEX89 - Reserved
			{
				result += this.OffsetFromBase.ToString("X8") + "\t";
				result += this.TimeStamp.ToString("X8") + "\t";
				result += tag.ToString("X") + "\t";

				result += this.Comment + Environment.NewLine;
			}
			else if ( tag == 14 ) //HEX89 - Reserved
			{
				result += this.OffsetFromBase.ToString("X8") + "\t";
				result += this.TimeStamp.ToString("X8") + "\t";
				result += tag.ToString("X") + "\t";

				result += this.Comment + Environment.NewLine;
			}
			else if ( tag == 15 ) //HEX89 - Reserved
			{
				result += this.OffsetFromBase.ToString("X8") + "\t";
				result += this.TimeStamp.ToString("X8") + "\t";
				result += tag.ToString("X") + "\t";

				result += this.Comment + Environment.NewLine;
			}
			else 
			{
				// A tag outside 0 to 15 yields an empty string, matching the empty comment the
				// constructor gave it.
				result = "";
			}

			return result;

		}
	}
}
