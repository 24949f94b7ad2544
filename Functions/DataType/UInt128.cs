namespace LANLETRA.HDT.Functions.DataType
{
	using System;
	using System.Collections;
		
	/// <summary>
	/// Unsigned, 128-bit value
	/// </summary>
	[Serializable]
	[CLSCompliant(false)]
	public partial struct	UInt128 : IComparable,IFormattable, IConvertible
	{
		/// <summary>
		/// Fifty decimal digits is room enough for the largest 128-bit value, which has 39 digits.
		/// </summary>
		private const int MaxBCD = 50;
		/// <summary>
		/// Holds 32 nibbles, one hex digit (0..15) per element, least significant nibble at index
		/// 0.
		/// </summary>
		private byte[]	m_Data;
		private static int[][] m_BCDValues = null;

		/// <summary>
		/// Creates an UInt128 from a byte array.
		/// </summary>
		/// <param name="data">Byte array which represent the number</param>
		public	UInt128( byte[] data )
		{
			if (data==null)
				throw new ArgumentNullException("Argument should not be null");

			// Each input byte is split into two nibbles, low nibble first, so byte 0 fills nibbles
			// 0 and 1; only the first 16 bytes are used.
			m_Data = new byte[32];
			byte j = 0;
			foreach(byte i in data)
			{
				// The check runs once per byte, and j always rises by 2, so it stays inside the 32
				// nibbles.
				if (j>=32) break;
				m_Data[j++] = (byte)(i & 0x0F);
				m_Data[j++] = (byte)((i >> 4) & 0x0F);
			}
			while(j<32)
				m_Data[j++] = 0;
		}

		/// <summary>
		/// Creates an UInt128 value from two UInt64 (Upper and Lower).
		/// </summary>
		/// <param name="Upper64"></param>
		/// <param name="Lower64"></param>
		public UInt128(UInt64 Upper64, UInt64 Lower64)
		{
			m_Data = new byte[32];
			UInt64 current = Lower64;
			int i;
			for(i=0;i<32;i++)
			{
				// After 16 nibbles (64 bits) the lower word is used up and the upper word supplies
				// nibbles 16..31.
				if (i==16) current = Upper64;
				m_Data[i] = (byte)(current & 0x0F);
				current >>=4;
			}
		}


		/// <summary>
		/// Creates a UInt128 from an hex string.
		/// </summary>
		/// <param name="data">A string representing the hex value</param>
		public UInt128(string data)
		{
			if (data=="")
				throw new ArgumentException("Argument should not contain empty string");

			if (data.Length>32)
				throw new ArgumentException("Argument cannot be greater then 32 nibbles (chars)");

			m_Data = new byte[32];
			try
			{
				// The string is read from its last character, so the rightmost hex digit goes into
				// nibble 0; for example "1F" gives nibble 0 = F and nibble 1 = 1.
				for(int i=data.Length;i>0;i--)
				{
					// Nibbles past the string's length keep their default of zero, so short
					// strings are padded with leading zeros.
					m_Data[data.Length-i] = (Byte)Convert.ToByte(data.Substring(i-1,1),16);
				}
			}
			catch(FormatException)
			{
				throw new ArgumentException("Argument MUST be a valid HEX number");
			}
		}

		/// <summary>
		/// Row i holds 16^i as little-endian decimal digits. The table is built once and shared by
		/// every instance.
		/// </summary>
		private int[][] BCDValues
		{
			get
			{
				if (m_BCDValues==null)
				{
					m_BCDValues = new int[32][];
					for(int i=0;i<32;i++)
					{
						m_BCDValues[i] = new int[MaxBCD];
					}
					m_BCDValues[0][0] = 1;
					
					// 16^i is made by adding 16^(i-1) to itself sixteen times, so only addition is
					// needed; for example row 1 becomes 16 from row 0's 1.
					for(int i=1;i<32;i++)
						for(int k=0;k<16;k++)
							m_BCDValues[i] = AddBCD(m_BCDValues[i],m_BCDValues[i-1]);
				}
				return m_BCDValues;
			}
		}

		/// <summary>
		/// Adds two decimal digit arrays (least significant digit first) with carry.
		/// </summary>
		private static int[] AddBCD(int[] a, int[] b)
		{
			int[] sum = new int[MaxBCD];
			int carry = 0;
			for(int i=0;i<MaxBCD;i++)
			{
				int d = a[i] + b[i] + carry;
				sum[i] = d % 10;
				carry = d / 10;
			}
			return sum;
		}

		/// <summary>
		/// Returns a string representation of the object (always decimal)
		/// </summary>
		/// <returns>Decimal equivalent string</returns>
		public override string ToString()
		{
			int[]	sum = new int[MaxBCD];
			int i;
			int j;

			// The decimal value is the sum of nibble[i] × 16^i, built up by repeated BCD addition.
			for(i=0;i<m_Data.Length;i++)
			{
				for(j=0;j<m_Data[i];j++)
				{
					sum = AddBCD(sum, BCDValues[i]);
				}
			}
			string ret = null;
			// Leading zero digits are skipped by starting from the most significant digit and
			// printing only once a nonzero digit has been seen.
			for(i=MaxBCD-1;i>=0;i--)
			{
				if (sum[i] > 0 || ret!=null)
				{
					if (ret==null) ret = "";
					ret += sum[i].ToString();
				}
			}
			// When the value is zero no digit is ever printed, so "0" is returned instead.
			if (ret==null) ret = "0";
			return ret;
		}

		/// <summary>
		/// Returns a string representation of the object (based on specified style)
		/// </summary>
		/// <param name="Style">Style of representation.</param>
		/// <returns>Value in specified style</returns>
		public string ToString(FormatStyle Style)
		{
			string c;
			switch(Style)
			{
				case FormatStyle.DECIMAL:
					return this.ToString();
				case FormatStyle.HEX:
					c="";
					// Each nibble is prepended, so the highest nibble comes first; leading zeros
					// are kept, giving 32 characters.
					foreach(Byte b in m_Data)
						c = c.Insert(0,b.ToString("X"));
					return c;
			}
			throw new ArgumentException("Format Style not supported");
		}


		/// <summary>
		/// Parse a byte[] to produce an UInt128
		/// </summary>
		/// <param name="data">Byte byffer representing the number</param>
		/// <returns>UInt128 instance</returns>
		public static UInt128 Parse(byte[] data)
		{
			return new UInt128(data);
		}


		/// <summary>
		/// Parses a string to produce an UInt128
		/// </summary>
		/// <param name="data">String to parse</param>
		/// <returns>UInt128 instance</returns>
		public static UInt128 Parse(string data)
		{
			return new UInt128(data);
		}

		/// <summary>
		/// Parses two UInt64 representing Upper and Lower to produce UInt128
		/// </summary>
		/// <param name="Upper64">64 bit MSBytes</param>
		/// <param name="Lower64">64 bit LSBytes</param>
		/// <returns>UInt128 instance</returns>
		public static UInt128 Parse(UInt64 Upper64, UInt64 Lower64)
		{
			return new UInt128(Upper64,Lower64);
		}

		/// <summary>
		/// Return a byte buffer representing the UInt128
		/// </summary>
		/// <returns>A byte buffer representing the UInt128</returns>
		public byte[] ToByteArray()
		{
			ArrayList rettable = new ArrayList();
			// The loop steps i twice per pass, once in the header and once here, so each pair of
			// nibbles packs into one byte, low nibble in the low half; 32 nibbles make 16 bytes.
			for(int i=0;i<m_Data.Length;i++)
			{
				Byte current = m_Data[i++];
				current |= (Byte)(m_Data[i]<<4);
				rettable.Add(current);
			}
			return (byte[])rettable.ToArray(typeof(Byte));
		}

		#region CASTS


		/// <summary>
		/// Convert a UInt128 to a sbyte
		/// </summary>
		/// <param name="value">The value to convert to a sbyte</param>
		/// <returns>A signed byte equivalent of the UInt128</returns>
		public static explicit operator SByte(UInt128 value)
		{
			if (value.m_Data==null)
				throw new ArgumentException("Invalid numeric value");

			// Only nibbles 1 and 0 are read, highest first, so higher bits are dropped and not
			// reported as an overflow.
			string c="";
			// Only supports 8 bit (Lower U128)
			for(SByte i=1;i>=0;i--)
				c+=value.m_Data[i].ToString("X");

			try
			{
				// Convert.ToSByte with base 16 reads "80".."FF" as two's complement, so those
				// values come out negative.
				SByte rc=Convert.ToSByte(c,16);
				return rc;

			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Convert a UInt128 to a byte
		/// </summary>
		/// <param name="value">The value to convert to a byte</param>
		/// <returns>A byte equivalent of the UInt128</returns>
		public static explicit operator Byte(UInt128 value)
		{
			if (value.m_Data==null)
				throw new ArgumentException("Invalid numeric value");

			string c="";
			// Only supports 8 bit (Lower U128)
			for(SByte i=1;i>=0;i--)
				c+=value.m_Data[i].ToString("X");

			try
			{
				Byte rc=Convert.ToByte(c,16);
				return rc;

			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Convert a UInt128 to a short
		/// </summary>
		/// <param name="value">The value to convert to short</param>
		/// <returns>A signed short equivalent of the UInt128</returns>
		public static explicit operator Int16(UInt128 value)
		{
			if (value.m_Data==null)
				throw new ArgumentException("Invalid numeric value");

			string c="";
			// Only supports 16 bit (Lower UInt64)
			for(SByte i=3;i>=0;i--)
				c+=value.m_Data[i].ToString("X");

			try
			{
				// A hex string of 8000..FFFF parses as a negative Int16.
				Int16 rc=Convert.ToInt16(c,16);
				return rc;

			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Convert a UInt128 to a unsigned short
		/// </summary>
		/// <param name="value">The value to convert to unsigned short</param>
		/// <returns>A unsigned short equivalent of the UInt128</returns>
		public static explicit operator UInt16(UInt128 value)
		{
			if (value.m_Data==null)
				throw new ArgumentException("Invalid numeric value");

			string c="";
			// Only supports 16 bit (Lower UInt64)
			for(SByte i=3;i>=0;i--)
				c+=value.m_Data[i].ToString("X");

			try
			{
				UInt16 rc=Convert.ToUInt16(c,16);
				return rc;

			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Convert a UInt128 to a int
		/// </summary>
		/// <param name="value">The value to convert to int</param>
		/// <returns>A int equivalent of the UInt128</returns>
		public static explicit operator Int32(UInt128 value)
		{
			if (value.m_Data==null)
				throw new ArgumentException("Invalid numeric value");

			string c="";
			// Only supports 32 bit (Lower UInt64)
			for(SByte i=7;i>=0;i--)
				c+=value.m_Data[i].ToString("X");

			try
			{
				Int32 rc=Convert.ToInt32(c,16);
				return rc;

			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Convert a UInt128 to a unsigned int
		/// </summary>
		/// <param name="value">The value to convert to unsigned int</param>
		/// <returns>A unsigned int equivalent of the UInt128</returns>
		public static explicit operator UInt32(UInt128 value)
		{
			if (value.m_Data==null)
				throw new ArgumentException("Invalid numeric value");

			string c="";
			// Only supports 32 bit (Lower UInt64)
			for(SByte i=7;i>=0;i--)
				c+=value.m_Data[i].ToString("X");

			try
			{
				UInt32 rc=Convert.ToUInt32(c,16);
				return rc;

			}
			catch(Exception e)
			{
				throw e;
			}
		}


		/// <summary>
		/// Convert a UInt128 to a long
		/// </summary>
		/// <param name="value">The value to convert to long</param>
		/// <returns>A signed long equivalent of the UInt128</returns>
		public static explicit operator Int64(UInt128 value)
		{
			if (value.m_Data==null)
				throw new ArgumentException("Invalid numeric value");

			string c="";
			// Only supports 64 bit (Lower UInt64)
			for(SByte i=15;i>=0;i--)
				c+=value.m_Data[i].ToString("X");

			try
			{
				Int64 rc=Convert.ToInt64(c,16);
				return rc;

			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Convert a UInt128 to a unsigned long
		/// </summary>
		/// <param name="value">The value to convert to unsigned long</param>
		/// <returns>A unsigned long equivalent of the UInt128</returns>
		public static explicit operator UInt64(UInt128 value)
		{
			if (value.m_Data==null)
				throw new ArgumentException("Invalid numeric value");

			string c="";
			// Only supports 64 bit (Lower UInt64)
			for(SByte i=15;i>=0;i--)
				c+=value.m_Data[i].ToString("X");

			try
			{
				UInt64 rc=Convert.ToUInt64(c,16);
				return rc;

			}
			catch(Exception e)
			{
				throw e;
			}
		}
		#endregion


		/// <summary>
		/// Exact equality comparision
		/// </summary>
		/// <param name="obj">Any IComparable value</param>
		/// <returns>True if equal, false otherwise</returns>
		public override bool Equals(object obj)
		{
			// Unlike the usual Equals contract, null and non-UInt128 arguments throw rather than
			// return false.
			if (obj==null)
				throw new ArgumentNullException("Argument should not be null");
			bool retvar = false;
			if(obj is UInt128)
			{
				UInt128 val = (UInt128)obj;
                // Compares all 32 nibbles and stops at the first one that differs.
                for(byte i=0; i<=31; i++)
				{
					if(m_Data[i] == val.m_Data[i])
					{
						retvar = true;
					}
					else
					{
						retvar = false;
						break;
					}
				}
				
				return retvar;
			}
			else
			{
				throw new ArgumentException("Argument should be a type of UInt128");
			}
		}

		/// <summary>
		/// Returns the hash code.
		/// </summary>
		/// <returns>The hash code.</returns>
		public override int GetHashCode()
		{
			// The hash comes from the nibble contents, so two equal values hash the same.
			int hash = 0;
			for(int i=0;i<m_Data.Length;i++)
				hash = unchecked(hash*31 + m_Data[i]);
			return hash;
		}

		/// <summary>
		/// Compareable interface implementation
		/// </summary>
		/// <param name="obj">another value to compare</param>
		/// <returns>
		/// Less then zero : This instance is less then obj.
		/// Zero : This instance is equal to obj.
		/// Greater then zero : This is greater then obj.
		/// </returns>
		public int CompareTo(object obj)
		{
			if (obj==null)
				throw new ArgumentNullException("Argument should not be null");
			if(obj is UInt128)
			{
				int retvar = 0;
				UInt128 val = (UInt128)obj;
				// Starts at the most significant nibble, so the first nibble that differs decides
				// the order.
				for(int i=31;i>=0;i--)
				{
					if(m_Data[i] == val.m_Data[i])
					{
                        retvar = 0;
					}	
					else if (m_Data[i] < val.m_Data[i])
					{
						retvar = -1;
						break;
					}
					else if (m_Data[i] > val.m_Data[i])
					{
						retvar = 1;
						break;
					}

				}
				return retvar;
			}
			else
			{
				throw new ArgumentException("Argument should be a type of UInt128");
			}
		}

		#region IFormattable Members

		string IFormattable.ToString(string format, IFormatProvider  formatProvider)
		{
			if (format==null)
				return ToString(FormatStyle.DECIMAL);
			// An empty format string is treated the same as "D".
			if (format=="")
				return ToString(FormatStyle.DECIMAL);
			if (format=="D" || format=="d")
				return ToString(FormatStyle.DECIMAL);
			if (format=="H" || format=="h")
				return ToString(FormatStyle.HEX);
			throw new FormatException("Unknown Format");
		}

		#endregion

		#region IConvertible Members


		public UInt64 ToUInt64(IFormatProvider provider)
		{
			return (UInt64)this;
		}

		public SByte ToSByte(IFormatProvider provider)
		{
			return (SByte)this;
		}

		public double ToDouble(IFormatProvider provider)
		{
			throw new InvalidCastException("Invalid cast operation");
		}

		public System.DateTime ToDateTime(IFormatProvider provider)
		{
			throw new InvalidCastException("Invalid cast operation");
		}

		public float ToSingle(IFormatProvider provider)
		{
			throw new InvalidCastException("Invalid cast operation");
		}

		public bool ToBoolean(IFormatProvider provider)
		{
			throw new InvalidCastException("Invalid cast operation");
		}

		public Int32 ToInt32(IFormatProvider provider)
		{
			return (Int32)this;
		}

		public UInt16 ToUInt16(IFormatProvider provider)
		{
			return (UInt16)this;
		}

		public Int16 ToInt16(IFormatProvider provider)
		{
			return (Int16)this;
		}

		string IConvertible.ToString(IFormatProvider provider)
		{
			return this.ToString();
		}

		public byte ToByte(IFormatProvider provider)
		{
			return (byte)this;
		}

		public char ToChar(IFormatProvider provider)
		{
			throw new InvalidCastException("Invalid cast operation");
		}

		public Int64 ToInt64(IFormatProvider provider)
		{
			return (Int64)this;
		}

		public TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		public decimal ToDecimal(IFormatProvider provider)
		{
			throw new InvalidCastException("Invalid cast operation");
		}

		public object ToType(Type conversionType, IFormatProvider provider)
		{
			// Matches by full type name; any type not listed here throws.
			if (conversionType.FullName == "System.Int16")
				return (Int16)this;
			if (conversionType.FullName == "System.UInt16")
				return (UInt16)this;
			if (conversionType.FullName == "System.Int32")
				return (Int32)this;
			if (conversionType.FullName == "System.UInt32")
				return (UInt32)this;
			if (conversionType.FullName == "System.Int64")
				return (Int64)this;
			if (conversionType.FullName == "System.UInt64")
				return (UInt64)this;
			if (conversionType.FullName == "System.Byte")
				return (Byte)this;
			if (conversionType.FullName == "System.SByte")
				return (SByte)this;
			throw new ArgumentException("Type not supported");

		}

		public UInt32 ToUInt32(IFormatProvider provider)
		{
			return (UInt32)this;
		}

		#endregion
	}
}
