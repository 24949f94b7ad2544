using System;
using System.Text;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Edit masks of the HDT grid cells. A mask position 'H' holds one upper-case hex digit, 'B'
	/// one bit (0 or 1) and 'A' one character (shown from a byte of two hex digits); any other
	/// mask character is a literal shown as it is, e.g. "HHHH:HHHHHHHHHHHHHHHH" or "HH HH HH".
	/// Full values are right-aligned like numbers: "12" in "HHHH" is "0012". Text being typed
	/// fills the mask from the left and may be shorter than it.
	/// </summary>
	public static class HDTMaskEdit
	{
		static bool IsPlaceholder(char m)
		{
			return m == 'H' || m == 'B' || m == 'A';
		}

		static bool IsHexDigit(char c)
		{
			return (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f');
		}

		static int CountPlaceholders(string mask)
		{
			int n = 0;
			foreach (char m in mask)
			{
				if (IsPlaceholder(m))
					n++;
			}
			return n;
		}

		/// <summary>
		/// data without the mask's literal characters.
		/// </summary>
		static string StripLiterals(string data, string mask)
		{
			StringBuilder raw = new StringBuilder();
			foreach (char c in data)
			{
				if (IsPlaceholder(c) || mask.IndexOf(c) < 0)
					raw.Append(c);
			}
			return raw.ToString();
		}

		/// <summary>
		/// A mask of one 'H' per hex digit of a value of the given width: 32 gives "HHHHHHHH".
		/// </summary>
		public static string GetHexMask(int valueSizeInBits)
		{
			return new string('H', (valueSizeInBits + 3) / 4);
		}

		/// <summary>
		/// The full masked text of data: digits are right-aligned, missing ones are '0', extra
		/// leading ones are cut, literals are put in. MaskData("400000", "HHHH:HHHHHHHH") gives
		/// "0000:00400000". Without a mask data is returned as it is.
		/// </summary>
		public static string MaskData(string data, string mask)
		{
			if (data == null)
				data = "";
			if (mask == null || mask.Length == 0)
				return data;

			string raw = StripLiterals(data, mask);
			char[] text = new char[mask.Length];
			int d = raw.Length - 1;
			for (int i = mask.Length - 1; i >= 0; i--)
			{
				char m = mask[i];
				if (m == 'A')
				{
					// Two hex digits are the byte of the character; a single character is shown
					// as it is.
					if (d >= 1 && IsHexDigit(raw[d]) && IsHexDigit(raw[d - 1]))
					{
						char c = (char)Convert.ToByte(raw.Substring(d - 1, 2), 16);
						text[i] = (c < ' ' || c > '~') ? '.' : c;
						d -= 2;
					}
					else
					{
						text[i] = d >= 0 ? raw[d--] : ' ';
					}
				}
				else if (IsPlaceholder(m))
				{
					text[i] = d >= 0 ? Char.ToUpper(raw[d--]) : '0';
				}
				else
				{
					text[i] = m;
				}
			}
			return new string(text);
		}

		/// <summary>
		/// The characters of masked text without its literals, at most as many as the mask holds
		/// (the rightmost ones); no padding. UnmaskedData("0010:00400000", "HHHH:HHHHHHHH")
		/// gives "001000400000".
		/// </summary>
		public static string UnmaskedData(string text, string mask)
		{
			if (text == null)
				return "";
			if (mask == null || mask.Length == 0)
				return text;

			string raw = StripLiterals(text, mask);
			int n = CountPlaceholders(mask);
			if (raw.Length > n)
				raw = raw.Substring(raw.Length - n);
			return raw;
		}

		/// <summary>
		/// data as shown in a grid of the given display type: with DISP_NORMAL the masked text,
		/// otherwise the digits, padded to the mask's hex digits, in groups of the display width
		/// counted from the right: 16 digits in DISP_32BIT give "HHHHHHHH HHHHHHHH". Passing a
		/// mask as data gives the mask for that display.
		/// </summary>
		public static string GetDisplayData(string data, DataDisplayType displayType, string mask)
		{
			if (displayType == DataDisplayType.DISP_NORMAL)
				return MaskData(data, mask);
			if (data == null)
				data = "";
			if (mask == null)
				mask = "";

			string raw = StripLiterals(data, mask).ToUpper();
			int digits = 0;
			foreach (char m in mask)
			{
				if (m == 'H')
					digits++;
			}
			if (raw.Length < digits)
				raw = raw.PadLeft(digits, '0');

			int group = (int)displayType / 4;
			string display = "";
			for (int end = raw.Length; end > 0; end -= group)
			{
				int start = Math.Max(0, end - group);
				display = raw.Substring(start, end - start) + (display.Length > 0 ? " " + display : "");
			}
			return display;
		}

		/// <summary>
		/// The data of text shown in a grid of the given display type: the characters without the
		/// mask's literals and, outside DISP_NORMAL, without the group spaces. Text being typed
		/// gives data as short as the text.
		/// </summary>
		public static string UnmaskedDisplayType(string text, string mask, DataDisplayType displayType)
		{
			string data = UnmaskedData(text, mask);
			if (displayType != DataDisplayType.DISP_NORMAL)
				data = data.Replace(" ", "");
			return data;
		}

		/// <summary>
		/// True when c may stand at mask position pos: a hex digit (0-9, A-F) at 'H', 0 or 1 at
		/// 'B', a printable character at 'A'. Nothing fits past the mask's end or at a literal.
		/// Without a mask any character fits.
		/// </summary>
		public static bool ValidInput(char c, int pos, string mask)
		{
			if (mask == null || mask.Length == 0)
				return true;
			if (pos < 0 || pos >= mask.Length)
				return false;

			switch (mask[pos])
			{
				case 'H':
					return (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F');
				case 'B':
					return c == '0' || c == '1';
				case 'A':
					return c >= ' ' && c <= '~';
				default:
					return false;
			}
		}

		/// <summary>
		/// The mask position a character typed at the caret goes to: the caret (at most the text
		/// length) moved past literals. Equals the mask length when the mask is full.
		/// </summary>
		public static int GetValidPosition(int textLength, int curPos, string mask)
		{
			int pos = Math.Min(curPos, textLength);
			if (mask == null)
				return pos;
			while (pos < mask.Length && !IsPlaceholder(mask[pos]))
				pos++;
			return pos;
		}

		/// <summary>
		/// The number of mask characters (not literals) before position pos of masked text.
		/// </summary>
		public static int UnmaskedPosition(string mask, int pos)
		{
			if (mask == null)
				return pos;
			int n = 0;
			for (int i = 0; i < pos && i < mask.Length; i++)
			{
				if (IsPlaceholder(mask[i]))
					n++;
			}
			return n;
		}

		/// <summary>
		/// The characters of text being typed without the literals at their mask positions.
		/// pos, a caret in text, becomes the caret in the returned characters.
		/// </summary>
		public static string UnmaskPartialData(string text, string mask, ref int pos)
		{
			if (text == null)
				text = "";
			if (mask == null)
				return text;

			StringBuilder raw = new StringBuilder();
			int rawPos = 0;
			for (int i = 0; i < text.Length; i++)
			{
				if (i < mask.Length && !IsPlaceholder(mask[i]) && text[i] == mask[i])
					continue;
				if (i < pos)
					rawPos++;
				raw.Append(text[i]);
			}
			pos = rawPos;
			return raw.ToString();
		}

		/// <summary>
		/// Text being typed from its characters: they fill the mask from the left with the
		/// literals between them, up to the last character. pos, a caret in the characters,
		/// becomes the caret in the text.
		/// </summary>
		public static string MaskPartialData(string data, string mask, ref int pos)
		{
			if (data == null)
				data = "";
			if (mask == null)
				return data;

			StringBuilder text = new StringBuilder();
			int textPos = 0;
			int d = 0;
			for (int i = 0; i < mask.Length && d < data.Length; i++)
			{
				if (IsPlaceholder(mask[i]))
				{
					text.Append(mask[i] == 'H' ? Char.ToUpper(data[d]) : data[d]);
					d++;
					if (d <= pos)
						textPos = text.Length;
				}
				else
				{
					text.Append(mask[i]);
				}
			}
			pos = textPos;
			return text.ToString();
		}

		/// <summary>
		/// Types c at the caret pos of masked text: it replaces the character there or is added at
		/// the end. pos moves past the typed character.
		/// </summary>
		public static string AddToMaskedData(string text, string mask, char c, ref int pos)
		{
			int rawPos = pos;
			string raw = UnmaskPartialData(text, mask, ref rawPos);
			if (rawPos < raw.Length)
				raw = raw.Substring(0, rawPos) + c + raw.Substring(rawPos + 1);
			else
				raw += c;
			rawPos++;
			string result = MaskPartialData(raw, mask, ref rawPos);
			pos = rawPos;
			return result;
		}
	}
}
