/*
 * Picks the Die subclass for a die ID and works out the core's L2 cache size and whether the L2 is
 * on the die. The L2CacheSizeInKB and L2CacheOnDie getters return cached values once the update
 * flag is set. Otherwise they call the subclass's UpdateL2CacheInfo and throw if it fails. DieK7
 * derives the answer from the node's revision, while DieK8 and DieClawhammer decode fields read
 * from a model-specific register.
 */
using System;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.Breakpoints;


namespace LANLETRA.HDT.Functions.PCB
{
	public abstract class Die
	{
		protected	PROCESSOR_DIE_ID	m_dieId;
		protected	Core				m_core;

		protected	UInt16				m_L2CacheSizeInKB;
		protected	Boolean				m_L2CacheOnDie;

		protected bool					m_bL2InfoUpdated	= false;

		public Die ( )																					{ }

		public static Die Create ( PROCESSOR_DIE_ID dieId, Core core )
		{
			Die die = null;

			// Unknown IDs throw; the CLAWHAMMER ID gets its own subclass, which derives from
			// DieK8.
			switch ( dieId )
			{
				case PROCESSOR_DIE_ID.K7SLOT:
				case PROCESSOR_DIE_ID.K7SOCKETA:
					die = new DieK7 ( );
					break;

				case PROCESSOR_DIE_ID.CLAWHAMMER:
					die = new DieClawhammer ( );
					break;

				case PROCESSOR_DIE_ID.JACKHAMMER:
				case PROCESSOR_DIE_ID.SLEDGEHAMMER:
				case PROCESSOR_DIE_ID.DRILLHAMMER:
					die = new DieK8 ( );
					break;

				default:
					throw new ApplicationException ( "LANLETRA.HDT.Functions.Systems.Die.Create ( ):\n Invalid Die id used." );
			}

			die.m_dieId = dieId;
			die.m_core = core;

			return die;
		}

		public UInt16 L2CacheSizeInKB
		{
			get
			{
				if ( m_bL2InfoUpdated )
				{
					return m_L2CacheSizeInKB;
				}
				if ( !UpdateL2CacheInfo ( ) )
				{
					throw new ApplicationException ( "LANLETRA.HDT.Functions.Systems.Die.L2CacheSizeInKB:\n Failed to update L2 Cache size from target." );
				}
				return m_L2CacheSizeInKB;
			}
		}
		public Boolean L2CacheOnDie
		{
			get
			{ 
				if ( m_bL2InfoUpdated )
				{
					return m_L2CacheOnDie;
				}
				if ( !UpdateL2CacheInfo ( ) )
				{
					throw new ApplicationException ( "LANLETRA.HDT.Functions.Systems.Die.L2CacheSizeInKB:\n Failed to update L2 Cache size from target." );
				}
				return m_L2CacheOnDie;
			}
		}

		protected abstract bool UpdateL2CacheInfo ( );
		/// <summary>
		/// Forces a fresh update, then reads both getters, which now return the cached values; the
		/// size comes back through the ref argument and the on-die flag as the result.
		/// </summary>
		protected virtual bool UpdateAndGetL2SizeInKB ( ref UInt16 L2CacheSizeInKB )
		{
				if ( !UpdateL2CacheInfo ( ) )
				{
					throw new ApplicationException ( "LANLETRA.HDT.Functions.Systems.Die.UpdateAndGetL2SizeInKB ( ):\n Failed to update L2 Cache size from target." );
				}
				L2CacheSizeInKB = this.L2CacheSizeInKB;
				return this.L2CacheOnDie;
		}
	} // Die



	public class DieK7 : Die
	{
		public DieK7 ( ) : base( ) { }

		protected override bool UpdateL2CacheInfo ( )
		{
			// By default Athlon family has the on-die L2.
			m_L2CacheOnDie = true;
			m_L2CacheSizeInKB = 256;

			// RevId below 3 gives an L2 off the die at 256 KB; RevId 3 gives 128 KB on die; 4 and
			// up gives 256 KB on die.
			if ( 0x03 > m_core.Node.RevId )
			{
				m_L2CacheOnDie = false;
			}
			else if ( 0x04 > m_core.Node.RevId )
			{
				m_L2CacheSizeInKB = 128;
			}
			m_bL2InfoUpdated = true;
			return true;
		}
	} // DieK7



	public class DieK8 : Die
	{
		public DieK8 ( ) : base ( ) { }

		protected override bool UpdateL2CacheInfo ( )
		{
			byte	IL2Size		= 0;
			byte	IL2Region	= 0;

			if ( !ReadIL2SizeRegion ( ref IL2Size, ref IL2Region ) )
			{
				throw new ApplicationException ( "LANLETRA.HDT.Functions.Systems.DieK8.UpdateL2CacheInfo ( ):\n Either Processor object or register SYS_INITL invalid" );
			}

			m_L2CacheOnDie = true;
			// IL2Size is tested bit by bit from bit 0, and the first set bit decides; a zero value
			// keeps 1024 KB. For example, IL2Size 1 with IL2Region 3 gives 128 + 64*3 = 320 KB.
			UInt16	nL2SizeInKB = 1024;

			if ( 0 < ( IL2Size & 0x01 ) )
			{
				nL2SizeInKB = 128;
				nL2SizeInKB += (UInt16) ( 64 * IL2Region );
				m_L2CacheSizeInKB = nL2SizeInKB;
				return true;
			}
			if ( 0 < ( IL2Size & 0x02 ) )
			{
				nL2SizeInKB = 256;
				// The region is masked but not shifted, so IL2Region 2 gives 256 + 128*2 = 512 KB.
				nL2SizeInKB += (UInt16) ( 128 * ( IL2Region & 0x06 ) );
				m_L2CacheSizeInKB = nL2SizeInKB;
				return true;
			}

			if ( 0 < ( IL2Size & 0x04 ) )
			{
				nL2SizeInKB = 512;
				if ( 0 < ( IL2Region & 0x04 ) )
				{
					nL2SizeInKB += 512;
				}
				m_L2CacheSizeInKB = nL2SizeInKB;
				return true;
			}

			if ( 1 > IL2Size )
			{
				m_L2CacheSizeInKB = nL2SizeInKB;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns false if the MSR is not in the list or cannot be read. The update flag is set
		/// here, before the caller decodes the size.
		/// </summary>
		protected virtual bool ReadIL2SizeRegion ( ref byte nIL2Size, ref byte nIL2Region )
		{
			Register sysInitldMsr = m_core.RegisterArray.RegisterByAddress_Class ( (UInt64) 0x00000000C0010010, REG_CLASS.MSR );
			if ( null == sysInitldMsr )
			{
				return false;
			}
			if ( !sysInitldMsr.ReadTarget ( ) )
			{
				return false;
			}
			UInt64 mask = sysInitldMsr.Value; 

			// IL2Size is MSR bits 30:28 (0 to 7). IL2Region moves bit 12 to bit 2 and bits 3:2 to
			// bits 1:0, so bit 12 set with bits 3:2 = 01 gives 5.
			nIL2Size = (byte) ( ( mask & 0x70000000 ) >> 28 );
			nIL2Region = (byte) ( ( ( mask & 0x00001000 ) >> 10 ) + ( ( mask & 0x0000000C ) >> 2 ) );
			m_bL2InfoUpdated = true;
			return true;
		}
	} // DieK8

	public class DieClawhammer : DieK8
	{
		public DieClawhammer ( ) : base ( ) { }

		protected override bool UpdateL2CacheInfo ( )
		{
			byte	IL2Size		= 0;
			byte	IL2Region	= 0;

			if ( !ReadIL2SizeRegion ( ref IL2Size, ref IL2Region ) )
			{
				throw new ApplicationException ( "LANLETRA.HDT.Functions.Systems.DieClawhammer.UpdateL2CacheInfo ( ):\n Either Processor object or register SYS_INITL invalid" );
			}

			m_L2CacheOnDie = true;
			// Only two cases are accepted: IL2Size bit 0 with region 0 or 1 gives 128 or 256 KB,
			// and bit 1 with region 0 gives 256 KB. Anything else returns false, which makes the
			// getters throw.
			UInt16	nL2SizeInKB = 256;
			if ( 0 < ( IL2Size & 0x01 ) && 2 > IL2Region )
			{
				nL2SizeInKB = 128;
				if ( 1 == IL2Region )
				{
					nL2SizeInKB += 128;
				}
				m_L2CacheSizeInKB = nL2SizeInKB;
				return true;
			}
			if ( 0 < ( IL2Size & 0x02 ) && 1 > IL2Region )
			{
				m_L2CacheSizeInKB = nL2SizeInKB;
				return true;
			}
			return false;
		}
	} // DieClawhammer
}
