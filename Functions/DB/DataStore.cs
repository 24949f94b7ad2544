/*
 * Builds a DataStore from an ODBC data source for a given set of CPU IDs. Create looks up the CPU
 * records, adds a generated record for each ID with no match, and derives a revision-key range
 * from the records. It then uses that range to filter cache, register and field queries.
 * GetRegisters turns each register row, with its subfields and their values, into record objects
 * and sorts them into instance lists or shared static lists. All queries go through one lazily
 * opened static connection, and two static flags record whether any CPU record had to be
 * generated.
 */
using System;
using System.Collections;
using LANLETRA.HDT;
using System.Data;
using System.Data.OleDb;
using System.Xml.Serialization;
using LANLETRA.HDT.Functions.Registers;
using System.Data.Odbc;
using System.IO;

namespace LANLETRA.HDT.Functions.DB
{
	/// <summary>
	/// Summary description for DataStore.
	/// </summary>
	public class DataStore
	{
		/// <summary>
		/// Chooses the register table GetRegisters reads and the record and list type each row
		/// becomes.
		/// </summary>
		private enum RegListType : int {
			Combination			= 0,
			Compound			= 1,
			Register			= 2
		};
		
		/// <summary>
		/// Holds the PCIVendors and PCIDevices tables. Each call to Create replaces it.
		/// </summary>
		public static DataSet DataSetPCI				= null;
		
		/// <summary>
		/// These static lists are shared by every instance and are filled by GetRegisters by
		/// RegClass. Nothing shown here clears them.
		/// </summary>
		public static ArrayList PCIHeader0				= new ArrayList();
		public static ArrayList PCIHeader1				= new ArrayList();
		public static ArrayList Device11001022			= new ArrayList();
		public static ArrayList Device11011022			= new ArrayList();
		public static ArrayList Device11021022			= new ArrayList();
		public static ArrayList Device11031022			= new ArrayList();

		/// <summary>
		/// Opened on first use by DBConnection and then reused for every query.
		/// </summary>
		private static OdbcConnection m_connection		= null;
		
		public ArrayList PlatformRegisters				= new ArrayList();
		public ArrayList NodeRegisters					= new ArrayList();
		public ArrayList CoreRegisters					= new ArrayList();
		public ArrayList CompoundRegisters				= new ArrayList();
		public ArrayList CombinationRegisters			= new ArrayList();
		[XmlElementAttribute("CpuRecK7")]
		public CpuRec[] CPUArrayRecs;
		[XmlElementAttribute("CacheArrayRec")]
		public CacheArrayRec[] CacheArrayRecs;
		
		/// <summary>
		/// These flags are static, so they reflect only the most recent call to Create, even when
		/// read through an instance.
		/// </summary>
		static bool m_unknownCPU;
		static bool m_invalidK7;

		/// <summary>
		/// An empty aCpuIds throws at aCpuIds[0]. That error is caught and rethrown as the wrapped
		/// "Fail to build DataStore" exception, like any other failure in this method.
		/// </summary>
		public static DataStore Create ( uint[] aCpuIds )
		{
			DataStore store						= null;

			int high							= 0;
			int low								= 0xfffffff;
			
			try {
				
				//
				// Get a list of known CPU recs
				//
				string queryString				= String.Format ( "SELECT * FROM CpuRecK7 WHERE CPUId = '{0:X4}'", aCpuIds[0] );
				
				// Only adjacent duplicates are skipped, so an unsorted list with a repeated ID
				// repeats that OR term, which has no effect on the result.
				for ( int i=1; i<aCpuIds.Length; i++ )			{
					//
					// Avoid duplicating CPUIds
					//
					if ( aCpuIds[i] != aCpuIds[i-1] )
					queryString				+= String.Format ( " OR CPUId = '{0:X4}'", aCpuIds[i] );
				}
				OdbcDataAdapter adapter		= new OdbcDataAdapter ( queryString, DBConnection );
				DataSet ds					= new DataSet ( "DataStore" );
				adapter.Fill ( ds, "CpuRecK7" );

				store						= ( DataStore ) XmlHelper.Create ( typeof(DataStore), ds );
				if ( store == null )			{
					throw new ApplicationException ( "CPU ID not supported" );
				}
				
				if ( store.CPUArrayRecs == null )			{
					store.CPUArrayRecs		= new CpuRec[0];
				}
				
				m_unknownCPU				= false;
				m_invalidK7					= false;
				ArrayList records			= new ArrayList ( store.CPUArrayRecs );

                // Compares numerically because the query pads IDs to four hex digits ("0644")
                // while generated records use no padding ("644"). Any ID with no row in the result
                // gets a generated record.
                foreach ( uint cpuId in aCpuIds )			{
					bool found				= false;
					foreach ( CpuRec rec in records )				{
						if ( Convert.ToInt32( rec.CPUId,16 ) == cpuId )						{
							found			= true;
							break;
						}
					}

					if ( ! found )			{
						records.Add ( CreateTemporyRecord ( cpuId ) );
					}
				}				
				//
				// Account and revision ranges for combination registers
				//
				foreach ( CpuRec rec in records )			{
					int val					= rec.RevKey;
					if ( val > high )		high = val;
					if ( val < low )		low  = val;
				}

				//
				// Read in PCI vendors and devices
				//
				DataSetPCI					= new DataSet ();
				queryString					= String.Format ( "SELECT * FROM PCIVendors" );
				adapter						= new OdbcDataAdapter ( queryString, DBConnection );
				adapter.Fill ( DataSetPCI, "PCIVendors" );
				queryString					= String.Format ( "SELECT * FROM PCIDevices" );
				adapter						= new OdbcDataAdapter ( queryString, DBConnection );
				adapter.Fill ( DataSetPCI, "PCIDevices" );

				//
				// create a row filter for common registers and combination registers
				//
				string query					= "CPURev_Low <= " + high.ToString() + " AND CPURev_High >= " + low.ToString();
				queryString						= String.Format ( "SELECT * FROM CacheArrayRec WHERE " + query );
				adapter							= new OdbcDataAdapter ( queryString, DBConnection );
				adapter.Fill ( ds, "CacheArrayRec" );
				// Re-creates the store from a dataset that now holds both CpuRecK7 and
				// CacheArrayRec, which replaces the object built earlier. Generated records
				// survive only through the records list.
				store							= ( DataStore ) XmlHelper.Create ( typeof(DataStore), ds );
				if ( store.CacheArrayRecs == null )
				{
					throw new ApplicationException ( "LANLETRA.HDT.Functions.DB.Create ( ):\n CombinationRegisterRec not supported" );
				}
				
				// A length mismatch means generated records were added. The store then takes the
				// combined list and marks the CPU as unknown.
				if (( store.CPUArrayRecs == null ) || ( store.CPUArrayRecs.Length != records.Count ))				{
					m_unknownCPU				= true;
					store.CPUArrayRecs			= (CpuRec[]) records.ToArray ( typeof(CpuRec) );
				}

				//
				// Read in registers
				//
				store.GetRegisters ( RegListType.Register, query );
				store.GetRegisters ( RegListType.Combination, query );
				store.GetRegisters ( RegListType.Compound, query );
			} 
			catch ( Exception exc )			{
				Console.WriteLine(exc.ToString());
				throw new ApplicationException ("LANLETRA.HDT.Functions.DB.Create ( ):\n Fail to build DataStore", exc );
			}

			return store;
		}

		/// <summary>
		/// Loads registers, their subfields (FieldRec, limited to the same revision range) and all
		/// field values (FieldValuesRec, unfiltered) into one dataset. It links them through two
		/// relations and builds the nested record arrays from the child rows.
		/// </summary>
		void GetRegisters ( RegListType regType, string cpuRevRange )			{
			string queryString						= "SELECT * FROM ";
			if ( regType == RegListType.Combination )				{
				queryString							+= "CombinationRegisterRec";
			}
			else if ( regType == RegListType.Compound )				{
				queryString							+= "CompoundRegisterRec";
			}
			else					{
				queryString							+= "RegisterRec";
			}
			queryString								+= " WHERE " + cpuRevRange + " ORDER BY RegUniID ASC";
			DataSet dataSet							= new DataSet ();
			OdbcDataAdapter adapter					= new OdbcDataAdapter ( queryString, DBConnection );
			adapter.Fill ( dataSet, "RegisterRec" );
			System.Data.DataTable regList			= dataSet.Tables[ "RegisterRec" ];

			string sQuery							= "SELECT * FROM FieldRec WHERE " + cpuRevRange + " ORDER BY StartBit ASC";
			OdbcDataAdapter adap					= new OdbcDataAdapter ( sQuery, DBConnection );
			adap.Fill ( dataSet, "SubFields" );
			DataTable subFieldList					= dataSet.Tables[ "SubFields" ];
			
			DataColumn primaryField					= regList.Columns["FieldId"];
			DataColumn forrignField					= subFieldList.Columns["FieldId"];
			// Passing false creates no constraints, so subfield or value rows whose parent is
			// missing are allowed. Those rows are simply never reached.
			DataRelation registerSubfield			= new DataRelation( "RegisterSubfield", primaryField, forrignField, false );
			dataSet.Relations.Add ( registerSubfield );
			
			string svQuery							= "SELECT * FROM FieldValuesRec";
			OdbcDataAdapter adpt					= new OdbcDataAdapter ( svQuery, DBConnection );
			adpt.Fill ( dataSet, "FieldValues" );
			DataTable valueList						= dataSet.Tables[ "FieldValues" ];
			
			primaryField							= subFieldList.Columns["ID"];
			forrignField							= valueList.Columns["FieldID"];
			DataRelation subfieldValues				= new DataRelation( "SubfieldValues", primaryField, forrignField, false );
			dataSet.Relations.Add ( subfieldValues );
			
			RegisterRec reg;
			foreach ( DataRow r in regList.Rows )				{
				if ( regType == RegListType.Combination )				{
					reg								= new CombinationRegisterRec ( r );
				}
				else if ( regType == RegListType.Compound )				{
					reg								= new CompoundRegisterRec ( r );
				}
				else					{
					reg								= new RegisterRec ( r );
				}

				DataRow[] rows					= r.GetChildRows(registerSubfield);
				reg.SubFields					= new FieldRec [ rows.Length ];
				for( int i=0; i<rows.Length; i++ )				{
					reg.SubFields [ i ]				= new FieldRec ( rows[i] );
					DataRow[] values				= rows[i].GetChildRows(subfieldValues);
					reg.SubFields [ i ].FieldValues			= new FieldValuesRec [ values.Length ];
					for ( int j=0; j<values.Length; j++ )		{
						reg.SubFields [ i ].FieldValues [ j ]	= new FieldValuesRec ( values[j] );
					}
				}
				// Combination and compound registers go to their own lists whatever their class.
				// For other registers, RegClass is tested before RegDependent, and a register that
				// matches no branch is dropped.
				if ( regType == RegListType.Combination )				{
					CombinationRegisters.Add ( new CombinationRegisterData ( reg as CombinationRegisterRec) );
				}
				else if ( regType == RegListType.Compound )				{
					CompoundRegisters.Add ( new CompoundRegisterData ( reg as CompoundRegisterRec) );
				}
				else if ( reg.RegClass == 8 )				{
					PCIHeader0.Add ( new RegisterData ( reg) );
				}
				else if ( reg.RegClass == 9 )				{
					PCIHeader1.Add ( new RegisterData ( reg) );
				}
				else if ( reg.RegClass == 16 )					{
					Device11001022.Add ( new RegisterData ( reg) );
				}
				else if ( reg.RegClass == 17 )					{
					Device11011022.Add ( new RegisterData ( reg) );
				}
				else if ( reg.RegClass == 18 )				{
					Device11021022.Add ( new RegisterData ( reg) );
				}
				else if ( reg.RegClass == 19 )					{
					Device11031022.Add ( new RegisterData ( reg) );
				}
				else if ( reg.RegDependent == 3 )				{
					CoreRegisters.Add ( new RegisterData ( reg) );
				}
				else if ( reg.RegDependent == 2 )				{
					NodeRegisters.Add ( new RegisterData ( reg) );
				}
				else if ( reg.RegDependent == 1 )				{
					PlatformRegisters.Add ( new RegisterData ( reg) );
				}
			}	
			
		}
		/// <summary>
		/// Creates and opens the connection on the first query. Later calls return the same object
		/// without checking its state.
		/// </summary>
		private static OdbcConnection DBConnection	{
			get						{
				 if ( m_connection != null )							return m_connection;
				string str = "DSN=HDT32DataStore;Uid=HDTUser;Pwd=<password>";
				m_connection = new OdbcConnection( str );
				m_connection.Open ();
				return m_connection;
			}
		}

		public static CpuRec CreateTemporyRecord ( uint cpuId )			{
			CpuRec rec						= new CpuRec ();
			
			rec.CPUId						= cpuId.ToString("X");

			// Example: 0x644 gives stepping 4, RevId 4 and 462 pins, because it is not below
			// 0x630.
			if ( ( cpuId >= 0x600 ) && ( cpuId <= 0x6ff ) )							{
				rec.FamilyId				= 0x7;
				rec.Stepping				= (byte) ( cpuId & 0x0f );
				rec.ProcName				= String.Format ( "Unknown K7 CPUID = {0:X}", cpuId );
				rec.RevId					= (byte) ( (cpuId & 0xf0) >> 4 );
				rec.NumPins					= 462;
				if ( cpuId < 0x630 )								{
					rec.NumPins				= 370;
				}
			}
			else								{
				m_invalidK7					= true;
				//
				// We assume all other CPUIDs are K8
				//
				rec.FamilyId				= 8;
				rec.Stepping				= (byte) ( cpuId & 0xf );
				rec.ProcName				= String.Format ( "Unknown CPU ({0:X})", cpuId );
				if ( cpuId < 0x20 )						{
					rec.RevId				= 0;
					rec.NumPins				= 754;
					if ( (cpuId & 0xf0) > 0 )							{
						rec.NumPins			= 940;
					}
				}
				else if ( (cpuId == 0x40) || (cpuId == 0x41) || (cpuId == 0x50) || (cpuId == 0x51) )						{
					rec.RevId				= 1;
					rec.NumPins				= 754;
					if ( (cpuId & 0xf0) > 0x4 )							{
						rec.NumPins			= 940;
					}
				}
				else					{
					// Example: 0x5A gives RevId ((0x5A & 0xf00) >> 8) + 2 = 2. Its 0x30 bits are
					// 0x10, so it has 940 pins. If those bits equal 0x20, NumPins stays unset.
					rec.RevId				= (byte) ( ( (cpuId & 0xf00 ) >> 8 ) + 2 );
					if ( ( cpuId & 0x30 ) == 0 )						{
						rec.NumPins			= 754;
					}
					else if ( 0x10 == ( cpuId & 0x30 ) )				{
						rec.NumPins			= 940;
					}
					else if ( 0x30 == ( cpuId & 0x30 ) )				{
						rec.NumPins			= 939;	// Well, mostly...
					}
				}
			}
			// Combines the values into one sortable key. For 0x644 that is 7*10000 + 4*100 + 4 =
			// 70404. For 0x5A it is 80000 + 200 + 10 = 80210.
			rec.RevKey			= (int) ((rec.FamilyId*10000) + (rec.RevId*100) + rec.Stepping );
			rec.NumCMPs			= 1;
			return rec;
		}
		
		internal bool UnknownCPU		{
			get							{ return m_unknownCPU; }
		}
		
		internal bool IsInvalidK7		{
			get							{ return m_invalidK7; }
		}
	}
}
