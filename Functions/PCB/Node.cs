/*
 * Represents one processor node. It keeps the node's CPU record, builds the node-level register
 * list, and creates one Core for each CMP counted in the record, each with its own JTAG mask.
 * Indexing by core number returns null for numbers past the end, and JTAGRegisters filters the
 * node registers by class.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Registers;


namespace LANLETRA.HDT.Functions.PCB
{
	public class Node
	{
		public int NumberPins
		{
			get { return cpuRec.NumPins; }
		}
		public string Name
		{
			get { return cpuRec.ProcName; }
		}
		public byte Family
		{
			get { return cpuRec.FamilyId; }
		}
		public UInt64 NodeMask
		{
			get { return cpuMask; }
		}
		public byte RevId
		{
			get { return cpuRec.RevId; }
		}
		public int RevKey
		{
			get { return cpuRec.RevKey; }
		}
		public int NodeIndex
		{
			get { return m_nodeIndex; }
		}
		public PROCESSOR_DIE_ID	DieId
		{
			get { return (PROCESSOR_DIE_ID) this.cpuRec.DieId; }
		}
		public UInt32 CPUId
		{
			// The record holds the CPU ID as hex text; for example, "1A" gives 26.
			get { return System.Convert.ToUInt32 ( this.cpuRec.CPUId, 16 ); }
		}

		private ArrayList			cores				= new ArrayList ( );
		private CpuRec				cpuRec;
		private UInt64              cpuMask;
		private RegisterList		m_registerList;
		private bool				m_hasSlave;
		private int					m_nodeIndex;

		internal Node ( DataStore dataStore, int cpuIndex, CpuRec cpuRec, bool hasSlave )
		{
			this.cpuRec = cpuRec;
			this.m_nodeIndex = cpuIndex;
			// The node mask is the mask for core 0 of this CPU index, the same call the loop makes
			// for its first core.
			cpuMask = JTagLib.Current.GetCpuMask ( cpuIndex, 0 );
			this.m_hasSlave = hasSlave;

			m_registerList = RegisterList.CreateRegisterList ( dataStore.NodeRegisters, this.cpuRec.RevKey, this.cpuMask, cpuIndex, this.m_hasSlave );
			for ( int i = 0; i < cpuRec.NumCMPs; i++ )
			{
				UInt64 cpuCoreMask = JTagLib.Current.GetCpuMask ( cpuIndex, i );
				cores.Add ( Core.Create ( dataStore, cpuCoreMask, this.cpuRec.RevKey, this, i, this.m_hasSlave ) );
			}
		}

		public ArrayList Cores
		{
			get { return cores; }
		}

		public Core this[int i]
		{
			get 
			{
				// Indices at or past Count print an error and return null; a negative index
				// reaches ArrayList, which throws.
				if (i < cores.Count)
				{
					return (Core)cores[i];
				}
				Console.WriteLine("ERROR: Core returned NULL");
				return null;
			}
		}
		public int Count
		{
			get { return cores.Count; }
		}
		public RegisterList RegisterArray
		{
			get { return m_registerList; }
		}
		public bool HasSlave
		{
			get { return m_hasSlave; }
		}
		/// <summary>
		/// Builds a new list on each call, holding only the node registers of class JTAG.
		/// </summary>
		public ArrayList JTAGRegisters ( )
		{
			ArrayList regArrayList = new ArrayList ( );

			foreach ( Register reg in m_registerList.Registers )
			{
				if ( REG_CLASS.JTAG == reg.RegisterType )
				{
					regArrayList.Add ( reg );
				}
			}
			return regArrayList;
		}
	}
}
