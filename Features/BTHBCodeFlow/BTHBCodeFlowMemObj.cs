/*
 * Adds one 32-bit history value to the disassembly memory object and carries it through
 * serialization. GetObjectData writes it under "m_historyFields" after the base data, and the
 * deserializing constructor reads it back.
 */
using System;
using LANLETRA.HDT.Functions.Memory;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace LANLETRA.HDT.Features.BTHBCodeFlow{
	[Serializable]
	public class BTHBCodeFlowMemObj : MemDisasmObj {
		private UInt32 m_historyFields = 0;
		public BTHBCodeFlowMemObj() {
		}
		/// <summary>
		/// GetValue throws if the stream has no "m_historyFields" key, so such a stream cannot be
		/// read into this type.
		/// </summary>
		public BTHBCodeFlowMemObj(SerializationInfo info, StreamingContext context) : base(info, context) {
			m_historyFields = (UInt32)info.GetValue("m_historyFields", typeof(UInt32));		}
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("m_historyFields", m_historyFields);
		}
		public UInt32 HistoryFields {
			get { return m_historyFields; }
			set { m_historyFields = value; }
		}
	}
}
