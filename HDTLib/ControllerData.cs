using System;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// State a feature controller saves in layouts and feature files. It records the platform it
	/// was taken on (revision key and core count per node), so that a controller can tell data
	/// from another target and switch to reader mode.
	/// </summary>
	[Serializable]
	public class ControllerData : ISerializable
	{
		/// <summary>
		/// Revision key of each node's CPU, in node order.
		/// </summary>
		public int[] m_revKeys;
		/// <summary>
		/// Number of cores of each node, in node order.
		/// </summary>
		public int[] m_coresPerNode;
		/// <summary>
		/// True while the data only shows a saved state and does not belong to the live target.
		/// </summary>
		public bool m_readerMode;

		/// <summary>
		/// Takes the revision keys and cores per node of the current platform.
		/// </summary>
		public ControllerData()
		{
			Platform platform = Platform.Current;
			m_coresPerNode = platform.CoresPerNode;
			m_revKeys = new int[platform.Count];
			for (int i = 0; i < platform.Count; i++)
			{
				m_revKeys[i] = platform[i].RevKey;
			}
			m_readerMode = false;
		}

		public ControllerData(SerializationInfo info, StreamingContext context)
		{
			m_revKeys = (int[])info.GetValue("Controller_m_revKeys", typeof(int[]));
			m_coresPerNode = (int[])info.GetValue("Controller_m_coresPerNode", typeof(int[]));
			m_readerMode = info.GetBoolean("Controller_m_readerMode");
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Controller_m_revKeys", m_revKeys);
			info.AddValue("Controller_m_coresPerNode", m_coresPerNode);
			info.AddValue("Controller_m_readerMode", m_readerMode);
		}

		/// <summary>
		/// True when both were taken on the same platform: equal revision keys and cores per node.
		/// </summary>
		public virtual bool Equals(ControllerData data)
		{
			return data != null && SameValues(m_revKeys, data.m_revKeys) && SameValues(m_coresPerNode, data.m_coresPerNode);
		}

		static bool SameValues(int[] a, int[] b)
		{
			if (a == null || b == null)
				return a == b;
			if (a.Length != b.Length)
				return false;
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
					return false;
			}
			return true;
		}
	}
}
