/*
 * Builds a static table of trace command encodings and lets callers look them up by display name
 * or by command type. Each CommandEncoding pairs a CmdType with a coherent and a non-coherent
 * field layout and a mask, and takes its default Name from CommandEncodings.ToString. The static
 * constructor fills Commands, the shorter CommandNames list and a name-to-encoding hash table.
 * Some entries are added only in internal builds. Command and PartialCommand return new copies of
 * the table entries, so UpdateCommandTypeByField on a returned copy leaves the shared entries
 * unchanged. The Is* helpers classify a CmdType by comparing enum values, so they depend on how
 * CmdType numbers its members.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using LANLETRA.HDT.Functions.DataType;

namespace LANLETRA.HDT.Functions.HTTrace
{

	/// <summary>
	/// Holds the shared encoding table plus the helpers that name and classify CmdType values.
	/// </summary>
	public class CommandEncodings
	{
		/// <summary>
		/// These strings are the words GetCommandString joins into a sized command's description,
		/// for example "NonCoherent,Normal,Byte".
		/// </summary>
		public const string NonCoherent = "NonCoherent";
		public const string Coherent = "Coherent";
		public const string Isochronous = "Isochronous";
		public const string Normal = "Normal";	
		public const string Byte = "Byte";
		public const string Dword = "Dword";
		public const string PassPosted = "PassPosted";
		public const string NotPassPosted = "NotPassPosted";

		/// <summary>
		/// The three-argument constructor uses one field layout for both the coherent and the
		/// non-coherent lists. Each entry's Name is built from its CmdType while this initializer
		/// runs. Initialize can call back into ToString at this point because GetCommandString
		/// reads only const strings and locals, not static fields that may still be unset.
		/// </summary>
		static public CommandEncoding Nop = new CommandEncoding(CmdType.Nop, CmdSubField.CommandComp, 0xFFFFFFC0UL);
		static public CommandEncoding VicBlk = new CommandEncoding(CmdType.VicBlk, CmdSubField.CommandCacheBlockReq, 0xFFFFFFC0UL);
		static public CommandEncoding Flush = new CommandEncoding(CmdType.Flush, CmdSubField.CommandFlush_NC, 0xFFFFFFC0UL);
		static public CommandEncoding ValidateBlk = new CommandEncoding(CmdType.ValidateBlk, CmdSubField.CommandCacheBlockReq, 0xFFFFFFC0UL);
		static public CommandEncoding RdBlk = new CommandEncoding(CmdType.RdBlk, CmdSubField.CommandCacheBlockReq, 0xFFFFFFC0UL);
		static public CommandEncoding RdBlkS = new CommandEncoding(CmdType.RdBlkS, CmdSubField.CommandCacheBlockReq, 0xFFFFFFC0UL);
		static public CommandEncoding RdBlkMod = new CommandEncoding(CmdType.RdBlkMod, CmdSubField.CommandCacheBlockReq, 0xFFFFFFC0UL);
		static public CommandEncoding ChangToDirty = new CommandEncoding(CmdType.ChangToDirty, CmdSubField.CommandCacheBlockReq, 0xFFFFFFC0UL);
		/// <summary>
		/// The four-argument form keeps separate coherent and non-coherent layouts. HasField then
		/// reports a field that appears in either list.
		/// </summary>
		static public CommandEncoding SizedWrNPC000 = new CommandEncoding(CmdType.SizedWrNPC000, CmdSubField.CommandSizedWr, CmdSubField.CommandSizedWr_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedWrNPC001 = new CommandEncoding(CmdType.SizedWrNPC001, CmdSubField.CommandSizedWr, CmdSubField.CommandSizedWr_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedWrNPC010 = new CommandEncoding(CmdType.SizedWrNPC010, CmdSubField.CommandSizedWr, CmdSubField.CommandSizedWr_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedWrNPC011 = new CommandEncoding(CmdType.SizedWrNPC011, CmdSubField.CommandSizedWr, CmdSubField.CommandSizedWr_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedWrNPC100 = new CommandEncoding(CmdType.SizedWrNPC100, CmdSubField.CommandSizedWr, CmdSubField.CommandSizedWr_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedWrNPC101 = new CommandEncoding(CmdType.SizedWrNPC101, CmdSubField.CommandSizedWr, CmdSubField.CommandSizedWr_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedWrNPC110 = new CommandEncoding(CmdType.SizedWrNPC110, CmdSubField.CommandSizedWr, CmdSubField.CommandSizedWr_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedWrNPC111 = new CommandEncoding(CmdType.SizedWrNPC111, CmdSubField.CommandSizedWr, CmdSubField.CommandSizedWr_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedRd0000 = new CommandEncoding(CmdType.SizedRd0000, CmdSubField.CommandSizedRd, CmdSubField.CommandSizedRd_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedRd0001 = new CommandEncoding(CmdType.SizedRd0001, CmdSubField.CommandSizedRd, CmdSubField.CommandSizedRd_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedRd0010 = new CommandEncoding(CmdType.SizedRd0010, CmdSubField.CommandSizedRd, CmdSubField.CommandSizedRd_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedRd0011 = new CommandEncoding(CmdType.SizedRd0011, CmdSubField.CommandSizedRd, CmdSubField.CommandSizedRd_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedRd0100 = new CommandEncoding(CmdType.SizedRd0100, CmdSubField.CommandSizedRd, CmdSubField.CommandSizedRd_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedRd0101 = new CommandEncoding(CmdType.SizedRd0101, CmdSubField.CommandSizedRd, CmdSubField.CommandSizedRd_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedRd0110 = new CommandEncoding(CmdType.SizedRd0110, CmdSubField.CommandSizedRd, CmdSubField.CommandSizedRd_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedRd0111 = new CommandEncoding(CmdType.SizedRd0111, CmdSubField.CommandSizedRd, CmdSubField.CommandSizedRd_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedRd1000 = new CommandEncoding(CmdType.SizedRd1000, CmdSubField.CommandSizedRd, CmdSubField.CommandSizedRd_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedRd1001 = new CommandEncoding(CmdType.SizedRd1001, CmdSubField.CommandSizedRd, CmdSubField.CommandSizedRd_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedRd1010 = new CommandEncoding(CmdType.SizedRd1010, CmdSubField.CommandSizedRd, CmdSubField.CommandSizedRd_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedRd1011 = new CommandEncoding(CmdType.SizedRd1011, CmdSubField.CommandSizedRd, CmdSubField.CommandSizedRd_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedRd1100 = new CommandEncoding(CmdType.SizedRd1100, CmdSubField.CommandSizedRd, CmdSubField.CommandSizedRd_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedRd1101 = new CommandEncoding(CmdType.SizedRd1101, CmdSubField.CommandSizedRd, CmdSubField.CommandSizedRd_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedRd1110 = new CommandEncoding(CmdType.SizedRd1110, CmdSubField.CommandSizedRd, CmdSubField.CommandSizedRd_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedRd1111 = new CommandEncoding(CmdType.SizedRd1111, CmdSubField.CommandSizedRd, CmdSubField.CommandSizedRd_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedWrPC000 = new CommandEncoding(CmdType.SizedWrPC000, CmdSubField.CommandSizedWr, CmdSubField.CommandSizedWr_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedWrPC001 = new CommandEncoding(CmdType.SizedWrPC001, CmdSubField.CommandSizedWr, CmdSubField.CommandSizedWr_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedWrPC010 = new CommandEncoding(CmdType.SizedWrPC010, CmdSubField.CommandSizedWr, CmdSubField.CommandSizedWr_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedWrPC011 = new CommandEncoding(CmdType.SizedWrPC011, CmdSubField.CommandSizedWr, CmdSubField.CommandSizedWr_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedWrPC100 = new CommandEncoding(CmdType.SizedWrPC100, CmdSubField.CommandSizedWr, CmdSubField.CommandSizedWr_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedWrPC101 = new CommandEncoding(CmdType.SizedWrPC101, CmdSubField.CommandSizedWr, CmdSubField.CommandSizedWr_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedWrPC110 = new CommandEncoding(CmdType.SizedWrPC110, CmdSubField.CommandSizedWr, CmdSubField.CommandSizedWr_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SizedWrPC111 = new CommandEncoding(CmdType.SizedWrPC111, CmdSubField.CommandSizedWr, CmdSubField.CommandSizedWr_NC, 0xFFFFFFC0UL);
		static public CommandEncoding ReadResp = new CommandEncoding(CmdType.ReadResp, CmdSubField.CommandReadResp, CmdSubField.CommandReadResp_NC, 0xFFFFFFC0UL);
		static public CommandEncoding ProbeResp = new CommandEncoding(CmdType.ProbeResp, CmdSubField.CommandProbeResp, 0xFFFFFFC0UL);
		static public CommandEncoding TgtStart = new CommandEncoding(CmdType.TgtStart, CmdSubField.CommandTargetStart, 0xFFFFFFC0UL);
		static public CommandEncoding TgtDone = new CommandEncoding(CmdType.TgtDone, CmdSubField.CommandTargetDone, CmdSubField.CommandTargetDone_NC, 0xFFFFFFC0UL);
		static public CommandEncoding SrcDone = new CommandEncoding(CmdType.SrcDone, CmdSubField.CommandSourceDone, 0xFFFFFFC0UL);
		static public CommandEncoding MemCancel = new CommandEncoding(CmdType.MemCancel, CmdSubField.CommandMemCancel, 0xFFFFFFC0UL);
		/// <summary>
		/// Probe and broadcast entries use mask 0xFFFFFFC1UL, while the command entries above use
		/// 0xFFFFFFC0UL; the code here does not read the mask.
		/// </summary>
		static public CommandEncoding Probe0 = new CommandEncoding(CmdType.Probe0, CmdSubField.CommandProbe, 0xFFFFFFC1UL);
		static public CommandEncoding Probe1 = new CommandEncoding(CmdType.Probe1, CmdSubField.CommandProbe, 0xFFFFFFC1UL);
		static public CommandEncoding Broadcast0 = new CommandEncoding(CmdType.Broadcast0, CmdSubField.CommandBroadcast, CmdSubField.CommandBroadcast_NC, 0xFFFFFFC1UL);
		static public CommandEncoding Broadcast1 = new CommandEncoding(CmdType.Broadcast1, CmdSubField.CommandBroadcast, CmdSubField.CommandBroadcast_NC, 0xFFFFFFC1UL);
		static public CommandEncoding Fence = new CommandEncoding(CmdType.Fence, CmdSubField.CommandFence_NC, 0xFFFFFFC0UL);
		static public CommandEncoding AtomicRMW = new CommandEncoding(CmdType.AtomicRMW, CmdSubField.CommandAtomicRMW, CmdSubField.CommandAtomicRMW_NC, 0xFFFFFFC0UL);
		static public CommandEncoding Sync = new CommandEncoding(CmdType.Sync, CmdSubField.CommandSync, CmdSubField.CommandSync, 0xFFFFFFC0UL);
		/// <summary>
		/// These five group entries carry explicit names in place of the generated one. They are
		/// never added to Commands, so only the name lookups reach them. The CmdType passed here is
		/// the one their copies report.
		/// </summary>
		static public CommandEncoding AllCommands = new CommandEncoding(CmdType.Nop, CmdSubField.CommandAll, CmdSubField.CommandAll, 0x3FUL, "All Commands");
		static public CommandEncoding NonPostedChannel = new CommandEncoding(CmdType.Nop, CmdSubField.CommandComp, CmdSubField.CommandComp, 0x1FUL, "NonPosted Channel");
		static public CommandEncoding PostedChannel = new CommandEncoding(CmdType.SizedWrPC000, CmdSubField.CommandComp, CmdSubField.CommandComp, 0x7UL, "Posted Channel");
		static public CommandEncoding ResponseChannel = new CommandEncoding(CmdType.ReadResp, CmdSubField.CommandComp, CmdSubField.CommandComp, 0x7UL, "Response Channel");
		static public CommandEncoding ProbeChannel = new CommandEncoding(CmdType.Probe0, CmdSubField.CommandComp, CmdSubField.CommandComp, 0x3UL, "Probe Channel");
		/// <summary>
		/// Maps each Name to its shared entry. It is filled only in the static constructor, and
		/// Command copies entries out of it instead of handing out the stored object.
		/// </summary>
		static private Hashtable m_nameEncodings = null;

		/// <summary>
		/// Holds every registered command encoding in insertion order. Where two entries share a
		/// Name, the earlier one wins in the hash table.
		/// </summary>
		static public ArrayList Commands = new ArrayList();
		/// <summary>
		/// Lists names for display. Each sized family appears once under its bare base name, so
		/// most entries here do not match a full Name key in the hash table.
		/// </summary>
		static public StringCollection CommandNames;

		/// <summary>
		/// Static field initializers run before this body, so every encoding above already exists
		/// when it is added to the lists.
		/// </summary>
		static CommandEncodings()
		{
			// The order of these calls sets which entry is kept when the hash table skips
			// duplicate names.
			Commands.Add(Nop);
			Commands.Add(Flush);
			Commands.Add(SizedWrNPC000);
			Commands.Add(SizedWrNPC001);
			Commands.Add(SizedWrNPC010);
			Commands.Add(SizedWrNPC011);
			Commands.Add(SizedWrNPC100);
			Commands.Add(SizedWrNPC101);
			Commands.Add(SizedWrNPC110);
			Commands.Add(SizedWrNPC111);
			Commands.Add(SizedRd0000);
			Commands.Add(SizedRd0001);
			Commands.Add(SizedRd0010);
			Commands.Add(SizedRd0011);
			Commands.Add(SizedRd0100);
			Commands.Add(SizedRd0101);
			Commands.Add(SizedRd0110);
			Commands.Add(SizedRd0111);
			Commands.Add(SizedRd1000);
			Commands.Add(SizedRd1001);
			Commands.Add(SizedRd1010);
			Commands.Add(SizedRd1011);
			Commands.Add(SizedRd1100);
			Commands.Add(SizedRd1101);
			Commands.Add(SizedRd1110);
			Commands.Add(SizedRd1111);
			Commands.Add(SizedWrPC000);
			Commands.Add(SizedWrPC001);
			Commands.Add(SizedWrPC010);
			Commands.Add(SizedWrPC011);
			Commands.Add(SizedWrPC100);
			Commands.Add(SizedWrPC101);
			Commands.Add(SizedWrPC110);
			Commands.Add(SizedWrPC111);
			Commands.Add(ReadResp);
			Commands.Add(TgtDone);
			Commands.Add(Broadcast0);
			Commands.Add(Broadcast1);
			Commands.Add(Fence);
			Commands.Add(AtomicRMW);
			Commands.Add(Sync);

			// Encodings added only in internal builds are absent from Commands, so Command(name)
			// returns null for them in other builds.
			if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL)
			{
				Commands.Add(VicBlk);
				Commands.Add(ValidateBlk);
				Commands.Add(RdBlk);
				Commands.Add(RdBlkS);
				Commands.Add(RdBlkMod);
				Commands.Add(ChangToDirty);
				Commands.Add(ProbeResp);
				Commands.Add(TgtStart);
				Commands.Add(SrcDone);
				Commands.Add(MemCancel);
				Commands.Add(Probe0);
				Commands.Add(Probe1);
			}

			// The non-sized entries use the full Name. For these types GetCommandString gives an
			// empty description, so Name equals the enum name or the fixed probe and broadcast
			// text.
			CommandNames = new StringCollection();
			CommandNames.Add(Nop.Name);
			CommandNames.Add(Flush.Name);
			// Only the command string is wanted here; the description out value is discarded.
			string dontCare;
			// The sized commands are listed once per family under their base name, so the bit
			// suffix and attribute list are dropped by using GetCommandString instead of Name.
			CommandNames.Add(GetCommandString(SizedWrNPC000.CommandType, out dontCare));
			CommandNames.Add(GetCommandString(SizedRd0000.CommandType, out dontCare));
			CommandNames.Add(GetCommandString(SizedWrPC000.CommandType, out dontCare));
			CommandNames.Add(ReadResp.Name);
			CommandNames.Add(TgtDone.Name);
			CommandNames.Add(Broadcast0.Name);
			CommandNames.Add(Broadcast1.Name);
			CommandNames.Add(Fence.Name);
			CommandNames.Add(AtomicRMW.Name);
			CommandNames.Add(Sync.Name);

			if (Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL)
			{
				CommandNames.Add(VicBlk.Name);
				CommandNames.Add(ValidateBlk.Name);
				CommandNames.Add(RdBlk.Name);
				CommandNames.Add(RdBlkS.Name);
				CommandNames.Add(RdBlkMod.Name);
				CommandNames.Add(ChangToDirty.Name);
				CommandNames.Add(ProbeResp.Name);
				CommandNames.Add(TgtStart.Name);
				CommandNames.Add(SrcDone.Name);
				CommandNames.Add(MemCancel.Name);
				CommandNames.Add(Probe0.Name);
				CommandNames.Add(Probe1.Name);
			}
						
			// Duplicate names are skipped because Hashtable.Add throws on an existing key.
			m_nameEncodings = new Hashtable();
			foreach (CommandEncoding ce in Commands)
			{
				if (!m_nameEncodings.Contains(ce.Name))
				{
					m_nameEncodings.Add(ce.Name, ce);
				}
			}
			// These five keys are added without a Contains check, so each custom name must differ
			// from every command name, or the static constructor throws.
			m_nameEncodings.Add(AllCommands.Name, AllCommands);
			m_nameEncodings.Add(NonPostedChannel.Name, NonPostedChannel);
			m_nameEncodings.Add(PostedChannel.Name, PostedChannel);
			m_nameEncodings.Add(ResponseChannel.Name, ResponseChannel);
			m_nameEncodings.Add(ProbeChannel.Name, ProbeChannel);
		}
		

		/// <summary>
		/// Returns null when the name is not a key, including internal-only commands in other
		/// builds. A null name makes Hashtable.ContainsKey throw.
		/// </summary>
		static public CommandEncoding Command(string name)
		{
			CommandEncoding ce = null;

			if (m_nameEncodings.ContainsKey(name))
			{
				ce = m_nameEncodings[name] as CommandEncoding;
				// The copy keeps the stored Name, so group names such as "All Commands" survive.
				// The field arrays are passed by reference and shared with the stored entry.
				ce = new CommandEncoding(ce.CommandType, ce.SubFields(true), ce.SubFields(false), ce.Mask, ce.Name);
			}
			
			return ce;
		}

		/// <summary>
		/// Tries an exact match first, then falls back to the first key that starts with the given
		/// text.
		/// </summary>
		static public CommandEncoding PartialCommand(string name)
		{
			CommandEncoding ce = Command(name);
			if (ce == null)
			{
				// Hashtable enumeration order is unspecified, so when several keys share the
				// prefix, which one is returned is not fixed. An empty name matches any key.
				foreach (string key in m_nameEncodings.Keys)
				{
					if (key.StartsWith(name))
					{
						ce = m_nameEncodings[key] as CommandEncoding;
						ce = new CommandEncoding(ce.CommandType, ce.SubFields(true), ce.SubFields(false), ce.Mask, ce.Name);
						break;
					}
				}
			}
			
			return ce;
		}

		/// <summary>
		/// Looks the type up by its generated display name. For example, a sized read whose value
		/// has bits 0 and 2 set and bits 1 and 3 clear is looked up as
		/// "SizedRd(Coherent,Normal,Dword,NotPassPosted)".
		/// </summary>
		static public CommandEncoding Command(CmdType cmdType)
		{
			CommandEncoding ce = Command(ToString(cmdType));

			// A type absent from the table, such as an internal-only command in another build,
			// gets a bare encoding with no fields and a zero mask. Its HasField therefore always
			// returns false, and RoutingInfo and SrcTag are false.
			if (ce == null)
				ce = new CommandEncoding(cmdType, new CmdFieldRec[] {}, 0UL);
			
			return ce;
		}

		/// <summary>
		/// Returns the display command name and, through description, a comma-separated attribute
		/// list. The three switches run in order, each one refining the name left by the one
		/// before.
		/// </summary>
		static public string GetCommandString(CmdType cmdType, out string description)
		{
			// Types that match none of the cases keep this enum name unchanged.
			string command = cmdType.ToString();
			// Commands outside the sized, probe and broadcast groups get an empty description and
			// keep their enum name.
			description = "";
			ArrayList descList = new ArrayList();
			
			switch (cmdType)
			{
				case CmdType.SizedWrNPC000:
				case CmdType.SizedWrNPC001:
				case CmdType.SizedWrNPC010:
				case CmdType.SizedWrNPC011:
				case CmdType.SizedWrNPC100:
				case CmdType.SizedWrNPC101:
				case CmdType.SizedWrNPC110:
				case CmdType.SizedWrNPC111:
				case CmdType.SizedRd0000:
				case CmdType.SizedRd0001:
				case CmdType.SizedRd0010:
				case CmdType.SizedRd0011:
				case CmdType.SizedRd0100:
				case CmdType.SizedRd0101:
				case CmdType.SizedRd0110:
				case CmdType.SizedRd0111:
				case CmdType.SizedRd1000:
				case CmdType.SizedRd1001:
				case CmdType.SizedRd1010:
				case CmdType.SizedRd1011:
				case CmdType.SizedRd1100:
				case CmdType.SizedRd1101:
				case CmdType.SizedRd1110:
				case CmdType.SizedRd1111:
				case CmdType.SizedWrPC000:
				case CmdType.SizedWrPC001:
				case CmdType.SizedWrPC010:
				case CmdType.SizedWrPC011:
				case CmdType.SizedWrPC100:
				case CmdType.SizedWrPC101:
				case CmdType.SizedWrPC110:
				case CmdType.SizedWrPC111:
					// Removing the three-character bit suffix turns "SizedWrNPC000" into
					// "SizedWrNPC" and "SizedWrPC101" into "SizedWrPC". Sized reads are left as
					// "SizedRd0" until the next switch.
					command = command.Substring(0, command.Length - 3);
					// Attributes are taken from the enum's numeric value, not from its name, so
					// the bit order here depends on how CmdType numbers these members. Bit 0 gives
					// coherence, bit 1 isochrony and bit 2 the size unit.
					if (((ulong)cmdType & 0x1) == 0)
						descList.Add(NonCoherent);
					else
						descList.Add(Coherent);
					if (((ulong)cmdType & 0x2) == 0)
						descList.Add(Normal);
					else
						descList.Add(Isochronous);

					if (((ulong)cmdType & 0x4) == 0)
						descList.Add(Byte);
					else
						descList.Add(Dword);
					break;
				default:
					break;
			}

			// Continuing the trace, "SizedRd0" loses its last character here and becomes
			// "SizedRd", and a fourth attribute is appended after the three added above.
			switch (cmdType)
			{
				case CmdType.SizedRd0000:
				case CmdType.SizedRd0001:
				case CmdType.SizedRd0010:
				case CmdType.SizedRd0011:
				case CmdType.SizedRd0100:
				case CmdType.SizedRd0101:
				case CmdType.SizedRd0110:
				case CmdType.SizedRd0111:
				case CmdType.SizedRd1000:
				case CmdType.SizedRd1001:
				case CmdType.SizedRd1010:
				case CmdType.SizedRd1011:
				case CmdType.SizedRd1100:
				case CmdType.SizedRd1101:
				case CmdType.SizedRd1110:
				case CmdType.SizedRd1111:
					// The fourth suffix digit is present only on reads, so one more character is
					// removed. Bit 3 then selects pass-posted ordering.
					command = command.Substring(0, command.Length - 1);
					if (((ulong)cmdType & 0x8) == 0)
						descList.Add(NotPassPosted);
					else
						descList.Add(PassPosted);
					break;
				default:
					break;
			}

			// Probe and broadcast types get fixed display names that state their response rule
			// instead of their enum names.
			switch (cmdType)
			{
				case CmdType.Probe0:
					command = "Probe(Resp to Source)";
					break;
				case CmdType.Probe1:
					command = "Probe(Resp to Target)";
					break;
				case CmdType.Broadcast0:
					command = "Broadcast(No resp required)";
					break;
				case CmdType.Broadcast1:
					command = "Broadcast(Resp required)";
					break;
				default:
					break;
			}

			// The attributes are joined with bare commas and no spaces. A non-sized type leaves
			// description as the empty string.
			if (descList.Count > 0)
			{
				description = (string) descList[0];
				for (int i=1; i< descList.Count; i++)
					description = description + "," + descList[i];
			} 
			

			return command;
		}

		/// <summary>
		/// Produces the default Name of every encoding. For example, a posted sized write whose low
		/// three value bits are clear becomes "SizedWrPC(NonCoherent,Normal,Byte)", while Nop stays
		/// "Nop".
		/// </summary>
		static public string ToString(CmdType cmdType)
		{
			string description;
			string str = GetCommandString(cmdType, out description);
			if (description != "")
				str = str + "(" + description + ")";
			return str;
		}

		/// <summary>
		/// The range tests assume each sized family occupies one contiguous run of CmdType values
		/// bounded by its 000 or 0000 and 111 or 1111 members.
		/// </summary>
		static public bool IsSizedWrNPC(CmdType cmd)
		{
			return ((cmd >= CmdType.SizedWrNPC000) && (cmd <= CmdType.SizedWrNPC111));
		}

		static public bool IsSizedWrPC(CmdType cmd)
		{
			return ((cmd >= CmdType.SizedWrPC000) && (cmd <= CmdType.SizedWrPC111));
		}

		/// <summary>
		/// Tests the same value range as IsSizedWrPC.
		/// </summary>
		static public bool IsPosted(CmdType cmd)
		{
			return ((cmd >= CmdType.SizedWrPC000) && (cmd <= CmdType.SizedWrPC111));
		}

		static public bool IsSizedWr(CmdType cmd)
		{
			return IsSizedWrNPC(cmd) || IsSizedWrPC(cmd);
		}

		static public bool IsSizedRd(CmdType cmd)
		{
			return ((cmd >= CmdType.SizedRd0000) && (cmd <= CmdType.SizedRd1111));
		}

		static public bool IsBroadcast(CmdType cmd)
		{
			return ((cmd == CmdType.Broadcast0) || (cmd == CmdType.Broadcast1));
		}

		static public bool IsProbe(CmdType cmd)
		{
			return ((cmd == CmdType.Probe0) || (cmd == CmdType.Probe1));
		}

		static public bool IsProbeChannel(CmdType cmd)
		{
			return IsProbe(cmd) || IsBroadcast(cmd);
		}

		/// <summary>
		/// Compares the raw numeric value against the inclusive range 0x30 to 0x35 instead of
		/// against named members.
		/// </summary>
		static public bool IsResponse(CmdType cmd)
		{
			return (((ulong)cmd >= 0x30) && ((ulong)cmd <= 0x35));
		}

		/// <summary>
		/// Covers only values strictly between the last sized read and the first posted sized
		/// write.
		/// </summary>
		static public bool IsInvalid(CmdType cmd)
		{
			return ((cmd > CmdType.SizedRd1111) && (cmd < CmdType.SizedWrPC000));
		}

		/// <summary>
		/// Returns true for every value numerically at or below SizedRd1111, whatever command those
		/// values belong to.
		/// </summary>
		static public bool IsNonPosted(CmdType cmd)
		{
			return (cmd <= CmdType.SizedRd1111);
		}
	}

	/// <summary>
	/// Describes one command's field layouts and mask. It also carries two flags computed once at
	/// construction, and its type and name can change afterwards through UpdateCommandTypeByField.
	/// </summary>
	public class CommandEncoding
	{
		private CmdType			m_cmdType;
		private ulong			m_mask; 
		private string			m_name; 
		private ArrayList		m_coherentFields;
		private ArrayList		m_nonCoherentFields;
		private bool			m_routingInfo;
		private bool			m_srcTag;
		/// <summary>
		/// These hold the caller's arrays, which SubFields returns, while the ArrayList fields
		/// above hold copies made for the membership tests.
		/// </summary>
		CmdFieldRec[]			m_c;
		CmdFieldRec[]			m_nc;

		/// <summary>
		/// Uses one layout for both lists, so HasField with ref outputs never reports a field in
		/// this list as coherent-only or non-coherent-only.
		/// </summary>
		public CommandEncoding(CmdType cmdType, CmdFieldRec[] fields, ulong mask)
		{
			Initialize(cmdType, fields, fields, mask);
		}

		public CommandEncoding(CmdType cmdType, CmdFieldRec[] coherentFields, CmdFieldRec[] nonCoherentFields, ulong mask)
		{
			Initialize(cmdType, coherentFields, nonCoherentFields, mask);
		}

		/// <summary>
		/// Sets the generated name first and then overwrites it. UpdateCommandTypeByField later
		/// keeps a custom name because it no longer equals the generated one.
		/// </summary>
		public CommandEncoding(CmdType cmdType, CmdFieldRec[] coherentFields, CmdFieldRec[] nonCoherentFields, ulong mask, string name)
		{
			Initialize(cmdType, coherentFields, nonCoherentFields, mask);
			m_name = name;
		}

		/// <summary>
		/// Every constructor goes through here. The flags computed below are not recomputed later,
		/// even when UpdateCommandTypeByField changes the command type.
		/// </summary>
		void Initialize(CmdType cmdType, CmdFieldRec[] coherentFields, CmdFieldRec[] nonCoherentFields, ulong mask)
		{
			m_cmdType = cmdType;
			m_mask = mask;
			// Calls CommandEncodings.ToString. Inside the static initializers this relies on that
			// method touching no static fields.
			m_name = CommandEncodings.ToString(cmdType);
			// The original arrays are kept for SubFields, while the ArrayList copies serve the
			// Contains checks. Changes made to an array after construction do not reach HasField.
			m_c = coherentFields;
			m_nc = nonCoherentFields;
			m_coherentFields = new ArrayList(coherentFields);
			m_nonCoherentFields = new ArrayList(nonCoherentFields);
			m_routingInfo = false;
			// Routing info is judged from the coherent layout only. Source or destination fields
			// that appear only in the non-coherent list do not set it.
			if ((m_coherentFields.Contains(CmdFieldRec.SrcUnit)) || 
				(m_coherentFields.Contains(CmdFieldRec.SrcNode)) || 
				(m_coherentFields.Contains(CmdFieldRec.DstUnit)) || 
				(m_coherentFields.Contains(CmdFieldRec.DstNode)))
				m_routingInfo = true;

			// Unlike RoutingInfo, this flag checks both field lists.
			m_srcTag = HasField(CmdFieldRec.SrcTag);
		}

		/// <summary>
		/// Uses ArrayList.Contains, which compares each element with Equals against the given
		/// field.
		/// </summary>
		public bool HasField(CmdFieldRec field)
		{
			bool has = false;

			if (m_coherentFields.Contains(field) || m_nonCoherentFields.Contains(field))
				has = true;
			
			return has;
		}

		/// <summary>
		/// When the field is in both lists, or in neither, both ref outputs are set to false. The
		/// return value tells those two cases apart.
		/// </summary>
		public bool HasField(CmdFieldRec field, ref bool isCoherentOnly, ref bool isNonCoherentOnly)
		{
			bool hasInCoherentFields = m_coherentFields.Contains(field);
			bool hasInNonCoherentFields = m_nonCoherentFields.Contains(field);

			isCoherentOnly = hasInCoherentFields && !hasInNonCoherentFields;
			isNonCoherentOnly = hasInNonCoherentFields && !hasInCoherentFields;
			
			return hasInCoherentFields || hasInNonCoherentFields;
		}

		public CmdType CommandType
		{
			get
			{
				return m_cmdType;
			}
		}

		/// <summary>
		/// Writes fieldVal into the bit range of the given field within the command type value,
		/// then stores the result as the new CmdType. It does nothing if neither layout contains
		/// the field, and it leaves the field lists, mask and flags unchanged.
		/// </summary>
		public void UpdateCommandTypeByField(CmdFieldRec field, ulong fieldVal)
		{
			if (HasField(field))
			{
				CmdType oldType = m_cmdType;
				// Builds the value from the hex text of the current type with the parameter 6 that
				// HDTData takes. SetBits then replaces only the bits from StartBit to EndBit.
				HDTData data = new HDTData(((ulong)m_cmdType).ToString("X"), 6);
				data.SetBits(fieldVal, field.StartBit, field.EndBit);
				m_cmdType = (CmdType)data.Value;
				// The name follows the new type only while it still equals the generated name of
				// the old type. Explicit names such as "Posted Channel" are kept.
				if (m_name == CommandEncodings.ToString(oldType))
					m_name = CommandEncodings.ToString(m_cmdType);
				data = null;
			}
		}

		public bool RoutingInfo
		{
			get
			{
				return m_routingInfo;
			}
		}

		public bool SrcTag
		{
			get
			{
				return m_srcTag;
			}
		}

		public string Name
		{
			get
			{
				return m_name;
			}
		}

		public ulong Mask
		{
			get
			{
				return m_mask;
			}
		}

		/// <summary>
		/// Returns the stored array itself, not a copy, so the coherent and non-coherent layouts
		/// are identical references when the three-argument constructor was used.
		/// </summary>
		public CmdFieldRec[] SubFields(bool coherent)
		{
			CmdFieldRec[] subFields = null;

			if (coherent)
				subFields = m_c;
			else
				subFields = m_nc;

			return subFields;
		}
	}
}
