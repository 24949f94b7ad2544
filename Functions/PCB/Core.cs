/*
 * Models one processor core. Create builds its register list, cache arrays, breakpoints, die,
 * operating mode and memory map, and keeps handles to a few registers looked up by ID. The
 * register list is built first because the later parts receive it through RegisterArray. The
 * GetRegisterList helpers map addresses or IDs to Register objects. SetRFlagsTF and ResetRFlagsTF
 * form a pair that turns on the trap flag and later clears it only if they were the ones to set
 * it.
 */
using System;
using log4net;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.OperatingMode;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.Breakpoints;


namespace LANLETRA.HDT.Functions.PCB
{
	public class Core
	{
		protected RegisterList		m_registerList;
		protected CacheArrayList	m_cacheArrayList;
		private OpMode				m_opMode;
		protected BreakpointList    m_breakpoints;

		private ulong				m_coreMask;
		private Node				m_node;
		private int					m_coreIndex;
		private bool				m_dbReadyStatus;
		private bool				m_enabled;
		private MemMapType			m_memMap;

		// RFlags TF change
		private bool				m_resetTFFlag;
		/// <summary>
		/// m_resetTFFlag records that SetRFlagsTF turned on the trap flag (RFLAGS bit 0x0100 on
		/// x86), so ResetRFlagsTF never clears a flag the target already had set.
		/// </summary>
		private Register			m_rflags;
		private Register			m_HDTCfg;

		private Register			m_debugCtlMSR;

		private VMCBRegisters		m_vmcbRegisters;

		protected Die				m_DieCoreOn			= null;

		private Core ( UInt64 mask, int coreIndex )
		{
			this.m_coreMask = mask;
			this.m_coreIndex = coreIndex;
			m_dbReadyStatus = false;
			m_enabled = true;
			m_resetTFFlag = false;
		}

		/// <summary>
		/// Order matters: RegisterArray is null until the list is built, and reading DieCoreOn
		/// before m_DieCoreOn is assigned creates a Die on demand. VMCB registers are created only
		/// when the register with the checked ID exists; otherwise VMCBRegisters stays null.
		/// </summary>
		public static Core Create ( DataStore dataStore, UInt64 coreMask, int revKey, Node node, int coreIndex, bool hasSlave )
		{
			Core core = new Core ( coreMask, coreIndex );

			core.m_node = node;
			core.m_registerList = RegisterList.CreateRegisterList ( dataStore.CoreRegisters, revKey, core.CoreMask, node.NodeIndex, hasSlave );
			core.m_registerList.AddCompoundRegisters ( dataStore.CompoundRegisters, dataStore, core.CoreMask, hasSlave );
			core.m_registerList.AddCombinationRegisters ( dataStore.CombinationRegisters, revKey, REG_DEPENDENT.CORE_BASED, core.CoreMask, hasSlave );
			core.m_cacheArrayList = CacheArrayList.Create ( core.RegisterArray, revKey, dataStore.CacheArrayRecs, core.DieCoreOn );
			core.m_breakpoints = new BreakpointList(core.RegisterArray, core);
			core.m_DieCoreOn = Die.Create ( node.DieId, core );
			core.m_opMode = new OpMode ( core );
			core.m_memMap = new MemMapType ( core );
			
			core.m_rflags = core.m_registerList.RegByID( "10000000008" );
			core.m_HDTCfg = core.m_registerList.RegByID( "300C001100A" );

			core.m_debugCtlMSR = core.m_registerList.RegByID( "300000001D9" );

			if ( null != core.RegisterArray.RegByID( "200000004B8" ) )
			{
				core.m_vmcbRegisters = new VMCBRegisters ( core );
			}

			return core;
		}

		public UInt64 CoreMask
		{
			get { return m_coreMask; }
		}
		public CacheArrayList CacheArray
		{
			get { return m_cacheArrayList; }
		}
		public RegisterList RegisterArray
		{
			get { return m_registerList; }
		}
		public OpMode OpMode
		{
			get { return m_opMode; }
		}
		public MemMapType MemMap
		{
			get { return m_memMap; }
		}
        /// <summary>
        /// contains breakpoints
        /// </summary>
        public BreakpointList Breakpoints
        {
            get { return m_breakpoints; }
        }
        public Node Node
        {
            get { return m_node; }
        }

		/// <summary>
		/// Returns null for an empty address list, an empty class list, or fewer classes than
		/// addresses. Otherwise the i-th address is looked up with the i-th class, so any extra
		/// classes are ignored.
		/// </summary>
		public Register[] GetRegisterList ( UInt64[] addrsList, int[] RegClassList )
		{
			if ( 1 > addrsList.Length || 1 > RegClassList.Length || RegClassList.Length < addrsList.Length )
			{
				return null;
			}

			Register[] regList = new Register[addrsList.Length];

			if ( null == regList )
			{
				return null;
			}

			for ( int i = 0; i < addrsList.Length; i++ )
			{
				regList[i] = RegisterArray.RegisterByAddress_Class ( addrsList[i], (REG_CLASS) RegClassList[i] );
			}

			return regList;
		}

		/// <summary>
		/// Looks up every address in the single given class; returns null for an empty list.
		/// </summary>
		public Register[] GetRegisterList ( UInt64[] addrsList, REG_CLASS regClass )
		{
			if ( 1 > addrsList.Length )
			{
				return null;
			}

			Register[] regList = new Register[addrsList.Length];

			if ( null == regList )
			{
				return null;
			}

			for ( int i = 0; i < addrsList.Length; i++ )
			{
				regList[i] = RegisterArray.RegisterByAddress_Class ( addrsList[i], regClass );
			}

			return regList;
		}

		/// <summary>
		/// Looks up each ID in order; returns null for an empty list.
		/// </summary>
		public Register[] GetRegisterList ( string[] regIdsList )
		{
			if ( 1 > regIdsList.Length )
			{
				return null;
			}

			Register[] regList = new Register[regIdsList.Length];

			if ( null == regList )
			{
				return null;
			}

			for ( int i = 0; i < regIdsList.Length; i++ )
			{
				regList[i] = RegisterArray.RegByID ( regIdsList[i] );
			}

			return regList;
		}


		public bool Enabled
		{
			get { return m_enabled; }
		}
		public bool DBReadyState
		{
			get { return m_dbReadyStatus; }
		}
		internal void SetDBReadyState ( bool dbReady )
		{
			m_dbReadyStatus = dbReady;
		}
		public Die DieCoreOn
		{
			get 
			{ 
				// Created on first access when none exists yet, then reused.
				if ( null != m_DieCoreOn )
				{
					return m_DieCoreOn;
				}

				m_DieCoreOn = Die.Create ( m_node.DieId, this );
				return m_DieCoreOn;
			}
		}


		/// <summary>
		/// If RFLAGS reads and TF is clear, sets TF and marks it for ResetRFlagsTF. If the read
		/// fails or TF was already set, nothing is written to RFLAGS. Bit 0x01 of the HDT config
		/// register is set in every case.
		/// </summary>
		public void SetRFlagsTF ( )
		{
			m_resetTFFlag = false;
			if ( m_rflags.ReadTarget ( ) && 0 == ( m_rflags.Value & 0x0100 ) )
			{
				m_resetTFFlag = true;
				m_rflags.Value = ( m_rflags.Value | 0x0100 );
				m_rflags.WriteTarget ( );
			}
			Register.SetBits( m_HDTCfg, 0x01 );
		}

		/// <summary>
		/// Clears TF only after SetRFlagsTF has set it, then clears the mark, so a second call does
		/// nothing.
		/// </summary>
		public void ResetRFlagsTF ( )
		{
			if ( m_resetTFFlag ) // no occurance of reseting while no flag marked as set
			{
				Register.ClearBits ( m_rflags, 0x0100 );
				m_resetTFFlag = false;
			}
		}

        public Register DebugCtlMSR
        {
            get { return m_debugCtlMSR; }
        }

		public int CoreIndex
		{ 
			get { return m_coreIndex; }
		}

		/// <summary>
		/// For example, node 0 and core 1 give "Node: 0, Core: 1".
		/// </summary>
		public string Description
		{
			get { return "Node: " + m_node.NodeIndex + ", Core: " + m_coreIndex; }
		}

		public VMCBRegisters VMCBRegisters
		{
			get { return m_vmcbRegisters; }
		}
	}
}
