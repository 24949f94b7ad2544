using System;
using System.Collections;
using LANLETRA.HDT.HDTLib;
using System.Runtime.Serialization;
using System.IO;
using LANLETRA.HDT.Functions.IOAccess;

namespace LANLETRA.HDT.Features.IOAccessFeature
{
	/// <summary>
	/// Controller class for the IO Access feature
	/// </summary>
	/// <date>August 8 2006</date>
	public class IOAccessController : IHDTController
	{
		public const int MAX_PORTS_READABLE = 255;
		/// <summary>
		/// Holds IOPortData entries in access order, with reads and writes mixed.
		/// </summary>
		ArrayList m_historyList;
		private IOPort m_objPort;

		public IOAccessController()
		{
			m_objPort = new IOPort();
			m_historyList = new ArrayList();
		}

		public ArrayList HistoryList 
		{
			get 
			{
				return m_historyList;
			}
		}

		/// <summary>
		/// Read values from consecutive ports starting at the address specified
		/// </summary>
		/// <param name="portAddress">Port Address used to read</param>
		/// <returns>IOPortData objects for all the ports that are read</returns>
		public ArrayList ReadPort(ulong portAddress, int accessSize, int numberOfPorts, ref string errorMsg)
		{
			ArrayList returnPorts = new ArrayList();
		
			// Clamps the count to 1..255, except that zero passes through unchanged. For example,
			// 300 becomes 255 and -5 becomes 1.
			if (numberOfPorts > MAX_PORTS_READABLE)
			{
				numberOfPorts = MAX_PORTS_READABLE;
			}
			else if (numberOfPorts < 0)
			{
				numberOfPorts = 1;
			}
			m_objPort.AccessSize = accessSize;
			// A zero count reads nothing and returns an empty list. On the first failed read the
			// loop stops and errorMsg takes the port's warning; ports read before it stay in the
			// result and the history.
			for (int currentPort = 0; currentPort < numberOfPorts; currentPort++)
			{
				m_objPort.PortAddress = portAddress;
				if (m_objPort.ReadTarget())
				{
					IOPortData lastPortData = new IOPortData(portAddress, m_objPort.StrValue, accessSize, "R");
					returnPorts.Add(lastPortData);
					m_historyList.Add(lastPortData);

					// Advances by one address per port whatever the access size, so a read of 3
					// ports from 0x60 covers 0x60, 0x61 and 0x62.
					portAddress = portAddress + 1;
				}
				else
				{
					errorMsg = m_objPort.WarningMsg;
					break;
				}
			}
			
			return returnPorts;
		}
			
		/// <summary>
		/// Write the value at the port address specified
		/// </summary>
		/// <param name="portAddress">Address to write</param>
		/// <param name="portValue">Value to write</param> 
		/// <returns>The port data of the write operation</returns>
		public IOPortData WritePort(ulong portAddress, ulong portValue, int accessSize, ref string errorMsg)
		{
			m_objPort.PortAddress = portAddress;
			m_objPort.AccessSize = accessSize;
			m_objPort.Value = portValue;

			// The record is built before WriteTarget runs, so the value it holds is the one
			// requested, and it is returned even when the write fails; only successful writes
			// enter the history.
			IOPortData lastPortData = new IOPortData(portAddress, m_objPort.StrValue, accessSize, "W");
				
			if (m_objPort.WriteTarget())
			{						
				m_historyList.Add(lastPortData);
			}
			else
			{
				errorMsg = m_objPort.WarningMsg;
			}
		
			return lastPortData;
		}

		public ControllerData ControllerData
		{
			get 
			{
				// The data object wraps the live history list, not a snapshot; accesses made after
				// this call also show up in it.
				return new IOAccessControllerData(m_historyList);
			}
			set 
			{
				if (value is IOAccessControllerData)
				{
					IOAccessControllerData controllerData = value as IOAccessControllerData;		
					// Adopts the restored list itself rather than copying it, so later reads and
					// writes append to the same ArrayList the session data holds.
					m_historyList = controllerData.m_historyList;
				}
				else
				{
					System.Console.WriteLine("ERROR");
				}
			}
		}

        /// <summary>
        /// Function will save in a textfile, contents of the access history.
        /// </summary>
        public void SaveTextfile(StreamWriter streamwriter)
        {          
            
            try
            {
                //adding headers            
                streamwriter.Write("R/W\t\t");
                streamwriter.Write("Port\t\t");
                streamwriter.Write("Size\t\t");
                streamwriter.Write("Value\t\t");

                // Walks the history from the last entry back to the first, so the export lists the
                // newest access first, while HistoryList itself stays in access order.
                for (int i = HistoryList.Count - 1; i >= 0; i--)
                {
                    IOPortData portData = HistoryList[i] as IOPortData;
                    // Each row starts with its own line break, so no line break follows the header
                    // or the final row.
                    streamwriter.WriteLine();
                    streamwriter.Write(portData.LastPortOperation + "\t\t");
                    streamwriter.Write(portData.PortAddress.ToString("X") + "\t\t");
                    streamwriter.Write(portData.AccessSize + "\t\t");
                    streamwriter.Write(portData.PortValue + "\t\t");                 
                }
            }
            catch (Exception ex)
            {
                // Write failures are logged and swallowed, so the caller cannot tell that the file
                // may be incomplete.
                Functions.Logger.log.Error(ex.Message);
            }
        }

		[Serializable]
		public class IOAccessControllerData : ControllerData, ISerializable
		{
			public ArrayList m_historyList;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="historyList">List of last accessed Port Values</param>
			public IOAccessControllerData(ArrayList historyList)
			{
				m_historyList = historyList;
			}

			/// <summary>
			/// Constructor for deserilization
			/// </summary>
			/// <param name="info">Serialization info</param>
			/// <param name="context">Streaming context</param>
			public IOAccessControllerData(SerializationInfo info, StreamingContext context) : base(info, context)
			{
				// The history is stored under the key "History", and GetObjectData must add it
				// under that same name.
				m_historyList = info.GetValue("History", typeof(ArrayList)) as ArrayList;
			}

			/// <summary>
			/// Method for Serialization
			/// </summary>
			/// <param name="info">Serialization Info</param>
			/// <param name="context">Streaming Context</param>
			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				info.AddValue("History", m_historyList);
			}

			public override bool Equals(ControllerData data)
			{
				return base.Equals(data);
			}
		}	
	}	

	/// <summary>
	/// IO Port Data
	/// </summary>
	[Serializable] 
	public class IOPortData
	{
		private ulong m_portAddress = 0;
		private string m_portValue;
		private int m_valueSize;
		private string m_operation;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="portAddress">Port Address</param>
		/// <param name="portValue">Port Value</param>
		/// <param name="valueSize">Value Size</param>
		/// <param name="portOperation">read or Write</param>
		public IOPortData(ulong portAddress, string portValue, int valueSize, string portOperation)
		{
			m_portAddress = portAddress;
			m_portValue = portValue;
			m_valueSize = valueSize;
			m_operation = portOperation;
		}

		/// <summary>
		/// Port Address
		/// </summary>
		public ulong PortAddress
		{
			get 
			{
				return m_portAddress;
			}
		}

		/// <summary>
		/// Port Value
		/// </summary>
		public string PortValue
		{
			get 
			{
				return m_portValue;
			}
		}

		/// <summary>
		/// Access Size
		/// </summary>
		public int AccessSize
		{
			get 
			{
				return m_valueSize;
			}
		}

		/// <summary>
		/// The port access was a read or a write
		/// </summary>
		public string LastPortOperation
		{
			get 
			{
				return m_operation;
			}
		}
	};
}
