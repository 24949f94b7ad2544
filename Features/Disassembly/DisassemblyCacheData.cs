/*
 * Pairs one cache data record with a tag naming the array it came from, the instruction cache or
 * the L2 data array, and saves both under two fixed keys through custom serialization. Both fields
 * are set only in the constructors, so a pair does not change after it is created.
 */
using System;
using LANLETRA.HDT.Functions.CacheArrays;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.Features.Disassembly
{
    [Serializable]
    class DisassemblyCacheData : ISerializable
    {
        /// <summary>
        /// Readers use this tag to decide which array's Data field bits they read from the record
        /// and write back into it.
        /// </summary>
        public enum CacheDataType { L2Data = 0, ICData = 1 };

        private CacheDataType m_dataType;
        private CacheData m_cacheData;

        public DisassemblyCacheData(CacheDataType dataType, CacheData cacheData)
        {
            m_cacheData = cacheData;
            m_dataType = dataType;
        }
        public CacheDataType DataType
        {
            get
            {
                return m_dataType;
            }
        }

        public CacheData CacheData
        {
            get
            {
                return m_cacheData;
            }
        }

        #region ISerializable Members

        public DisassemblyCacheData(SerializationInfo info, StreamingContext context)
        {
            m_dataType = (DisassemblyCacheData.CacheDataType)info.GetValue("CacheData_dataType", typeof(DisassemblyCacheData.CacheDataType));
            m_cacheData = (CacheData)info.GetValue("CacheData_cacheData", typeof(CacheData));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("CacheData_dataType", m_dataType);
            info.AddValue("CacheData_cacheData", m_cacheData);

        }

        #endregion
    }
}
