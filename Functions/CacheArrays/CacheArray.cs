/*
 * Models a cache array that is read and written through two registers. The address register
 * carries the WAY, Index and Bank fields plus W and ArrayID, and the data register carries the
 * contents. The constructor indexes all fields by name, orders them for display and derives way,
 * bank and index limits. Some ids get fixed limits, and the L2 size lookup can be deferred.
 * BatchRead and BatchWrite load field values into the registers, collect JTAG batch elements and
 * map the results to CacheData, whose hex form is the data bits followed by the address bits.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.DataType;

namespace LANLETRA.HDT.Functions.CacheArrays 
{
    public class CacheArray 
    {
        int m_id;
        string m_name;
        Register m_address;
        Register m_data;
        /// <summary>
        /// Every field of both registers, keyed by name; Hashtable.Add throws on a duplicate name,
        /// so the two registers cannot share a field name.
        /// </summary>
        Hashtable m_fields;
        ulong m_arrayID;
        /// <summary>
        /// Display order: address fields other than W and ArrayID, with WAY, Index and Bank moved
        /// to the front when present, followed by every data field.
        /// </summary>
        ArrayList m_dispFields;
        int m_batchElements = 0;
        /// <summary>
        /// Number of address fields in m_dispFields; DisplayFields uses it as the point where data
        /// fields begin.
        /// </summary>
        int m_addrFields;
        int m_maxIndex;
        int m_maxWay;
        int m_maxBank;
        int m_dataSize;
        int m_indexChange;
        /// <summary>
        /// Non-null only while the L2 size could not be read; MaxIndex and the DB-ready handler
        /// retry while it is set.
        /// </summary>
        Die m_die;

        internal CacheArray(int id, Register address, Register data, ulong arrayID, string name, Die die) 
        {
            m_id = id;
            m_name = name;
            m_arrayID = arrayID;
            // Cleared whatever die is passed; the die is kept only in the L2 catch path below.
            m_die = null;

            m_fields = new Hashtable();
            m_dispFields = new ArrayList();

            m_address = address;
            m_batchElements += m_address.BatchElementCount;
            m_addrFields = 0;
            foreach (RegisterField registerField in m_address.RegisterFields)
            {
                m_fields.Add(registerField.Name, registerField);
                // W and ArrayID are set by Read, Write and the batch methods, and are never
                // displayed or counted as address display fields.
                if (registerField.Name != "W" && registerField.Name != "ArrayID")
                {
                    m_addrFields++;
                    if (registerField.Name == "WAY")
                    {
                        m_dispFields.Insert(0, registerField);
                    }
                    else if (registerField.Name == "Index" && m_dispFields.Count > 0)
                    {
                        if (((RegisterField)m_dispFields[0]).Name != "WAY")
                        {
                            m_dispFields.Insert(0, registerField);
                        }
                        else if (m_dispFields.Count == 1)
                        {
                            m_dispFields.Add(registerField);
                        }
                        else
                        {
                            m_dispFields.Insert(1, registerField);
                        }
                    }
                    else if (registerField.Name == "Bank" && m_dispFields.Count > 1)
                    {
                        m_dispFields.Insert(2, registerField);
                    }
                    else
                    {
                        m_dispFields.Add(registerField);
                    }
                }
            }
            
            m_data = data;
            m_batchElements += m_data.BatchElementCount;
            
            foreach (RegisterField registerField in m_data.RegisterFields)
            {
                m_fields.Add(registerField.Name, registerField);
                m_dispFields.Add(registerField);
            }
            
            m_maxWay = 1;
            m_maxBank = 1;
            m_maxIndex = 1;
            m_dataSize = 0;

            RegisterField field = GetField("WAY");
            if (field != null)
            {
                // Each limit is 2 to the field's width; e.g. a 2-bit WAY gives 4 ways. A missing
                // field leaves its limit at 1.
                m_maxWay = (int)Math.Pow(2, field.ValueSizeInBits);
            }

            field = GetField("Bank");
            if (field != null)
            {
                m_maxBank = (int)Math.Pow(2, field.ValueSizeInBits);
            }

            field = GetField("Index");
            if (field != null)
            {
                m_maxIndex = (int)Math.Pow(2, field.ValueSizeInBits);
            }

            // IndexChange starts at the full index count; only the first TLB group below sets a
            // different value (0x20, with MaxIndex 0x28).
            m_indexChange = m_maxIndex;

            field = GetField("Data");
            if (field != null)
            {
                m_dataSize = GetField("Data").ValueSizeInBits;
            }

            // These ids use fixed index counts instead of the count derived from the field width.
            if (m_id == CACHES.ICacheL1TLBArray || m_id == CACHES.DCacheL1TLBAArray || m_id == CACHES.DCacheL1TLBBArray)
            {
                m_maxIndex = 0x28;
                m_indexChange = 0x20;
            }
            else if (m_id == CACHES.DCacheL1TLBAArrayK7 || m_id == CACHES.DCacheL1TLBBArrayK7 || m_id == CACHES.DCacheL1TLBLinearArrayK7)
            {
                m_maxIndex = 0x14;
            }

            else if (m_id == CACHES.L2CacheDataArray)
            {
                // If the die cannot report its L2 size, MaxIndex starts at 0 and the die is kept.
                // The size is retried when all DB-ready lines go high and on every MaxIndex read.
                try
                {
                    m_maxIndex = die.L2CacheSizeInKB;
                    m_die = null;
                }
                catch (Exception)
                {
                    m_die = die;
                    m_maxIndex = 0;
                    JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate(OnDBReadyAssertedAll);
                }
            }
        }

        public int BatchElementCount
        {
            get
            {
                return m_batchElements;
            }
        }

        public void Read()
        {
            // SetFieldValue ignores names a register lacks, so W and ArrayID are set only where
            // they exist. The address register is written before the data register is read.
            SetFieldValue("W", 0);
            SetFieldValue("ArrayID", m_arrayID);
            m_address.WriteTarget();
            m_data.ReadTarget();
        }

        public void Write()
        {
            // The data register is written before the address register, the same order that
            // WriteBatchElements uses.
            SetFieldValue("W", 1);
            SetFieldValue("ArrayID", m_arrayID);
            m_data.WriteTarget();
            m_address.WriteTarget();
        }

        /// <summary>
        /// The getter returns the address elements, then the data elements; the 1 and 0 arguments
        /// match Read, which writes the address and reads the data. The setter splits a list in
        /// that same order, so it needs at least BatchElementCount elements.
        /// </summary>
        public ArrayList ReadBatchElements
        {
            get
            {
                SetFieldValue("W", 0);
                SetFieldValue("ArrayID", m_arrayID);
                ArrayList batchElements = new ArrayList();
                batchElements.AddRange(m_address.GetBatchElements(1));
                batchElements.AddRange(m_data.GetBatchElements(0));
                return batchElements;
            }
            set
            {
                m_address.SetBatchElements(value.GetRange(0, m_address.BatchElementCount));
                m_data.SetBatchElements(value.GetRange(m_address.BatchElementCount, m_data.BatchElementCount));
            }
        }

        public ArrayList WriteBatchElements()
        {
            SetFieldValue("W", 1);
            SetFieldValue("ArrayID", m_arrayID);
            ArrayList batchElements = new ArrayList();
            batchElements.AddRange(m_data.GetBatchElements(1));
            batchElements.AddRange(m_address.GetBatchElements(1));
            return batchElements;
        }

        public int ID
        {
            get
            {
                return m_id;
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Zeroes both registers, so any field a batch does not set starts at 0.
        /// </summary>
        public void Reset()
        {
            m_address.Value = 0;
            m_data.Value = 0;
        }

        /// <summary>
        /// Unknown names are ignored without error, which lets callers set WAY, Bank, W or ArrayID
        /// on arrays that lack them.
        /// </summary>
        public void SetFieldValue(string name, ulong data)
        {
            if (m_fields.Contains(name))
            {
                ((RegisterField)m_fields[name]).Value = data;
            }
        }

        public void SetFieldValue(string name, string data)
        {
            if (m_fields.Contains(name))
            {
                ((RegisterField)m_fields[name]).StrValue = data;
            }
        }

        /// <summary>
        /// Returns null for an unknown name; the constructor relies on this to leave a limit at 1.
        /// </summary>
        public RegisterField GetField(string name)
        {
            RegisterField field = null;
            if (m_fields.Contains(name))
            {
                field = m_fields[name] as RegisterField;
            }
            return field;
        }

        /// <summary>
        /// Retries the deferred L2 size on each read while m_die is set. Success caches the size
        /// and stops further retries; failure returns 0 and leaves m_die set.
        /// </summary>
        public int MaxIndex
        {
            get
            {
                if(m_die != null)
                {
                    try
                    {
                        m_maxIndex = m_die.L2CacheSizeInKB;
                        m_die = null;
                    }
                    catch(Exception)
                    {
                        m_maxIndex = 0;
                    }
                }
                return m_maxIndex;
            }
        }

        public int MaxWay
        {
            get
            {
                return m_maxWay;
            }
        }

        public int MaxBank
        {
            get
            {
                return m_maxBank;
            }
        }

        public int DataSize
        {
            get
            {
                return m_dataSize;
            }
        }

        public int IndexChange
        {
            get
            {
                return m_indexChange;
            }
        }

        /// <summary>
        /// Queues one read for each index and bank pair with the way fixed, then runs all of them
        /// as one batch. E.g. startIndex 4, indexes 2 and banks 2 queue (4,0), (4,1), (5,0), (5,1)
        /// and return four CacheData in that order.
        /// </summary>
        public ArrayList BatchRead(int way, int startIndex, int indexes, int banks)
        {
            ArrayList cacheDataList = new ArrayList();
            ArrayList batchElements = new ArrayList();
            Reset();
            if (GetField("WAY") != null)
            {
                SetFieldValue("WAY", (ulong)way);
            }
            for (int index = startIndex; index < startIndex + indexes; index++)
            {
                SetFieldValue("Index", (ulong)index);
                for (int bank = 0; bank < banks; bank++)
                {
                    if (GetField("Bank") != null)
                    {
                        SetFieldValue("Bank", (ulong)bank);
                    }
                    batchElements.AddRange(ReadBatchElements);
                }
            }

            //For Sherlock Caches, we cannot use the down slavechip's data, because it is gold dice.  We must get the data from the up slavechip.
            JL_CONFIG config = new JL_CONFIG();

            // The current configuration is saved here so it can be restored after the second pass
            // below.
            if (m_address.HasSlave)
            {
                config = JTagLib.Current.GetSherlockValue();
                JTagLib.Current.SetSherlockGold();
            }

            BatchElement[] elements = JTagLib.Current.HDT_DoBatch(batchElements);

            // Element-wise XOR of the two passes. Positions past the first pass's result count get
            // empty elements, so the list length matches the number of elements requested.
            ArrayList cacheDataToXOR = new ArrayList();
            if (m_address.HasSlave)
            {
                JTagLib.Current.SetSherlockTest();
                ArrayList elementCollection = new ArrayList(elements);
                BatchElement[] slaveElements = JTagLib.Current.HDT_DoBatch(elementCollection);
                JTagLib.Current.SetSherlockValue(config);

                for (int i = 0; i < batchElements.Count; i++)
                {
                    if (elementCollection.Count > i)
                    {
                        BatchElement batchElement = new BatchElement();
                        batchElement.Value = elements[i].Value ^ slaveElements[i].Value;
                        cacheDataToXOR.Add(batchElement);
                    }
                    else
                    {
                        cacheDataToXOR.Add(new BatchElement());
                    }
                }
            }

            // Each group of BatchElementCount results is loaded into the registers through the
            // ReadBatchElements setter and then captured through HexValue. The XOR data is
            // attached only when the XOR list matches the result count, which in effect happens
            // only on the slave path. The registers end up holding the last group loaded.
            batchElements = new ArrayList(elements);
            for (int i = 0; i < batchElements.Count; i+=BatchElementCount)
            {
                ReadBatchElements = batchElements.GetRange(i, BatchElementCount);
                CacheData cacheData = new CacheData(HexValue, m_address.ValueSizeInBits + m_data.ValueSizeInBits);
                if (cacheDataToXOR.Count == batchElements.Count)
                {                
                    ReadBatchElements = cacheDataToXOR.GetRange(i, BatchElementCount);
                    cacheData.SetXORData(HexValue);
                }
                cacheDataList.Add(cacheData);
            }
            return cacheDataList;
        }

        /// <summary>
        /// Loads each CacheData's hex value into the registers and collects that entry's write
        /// elements, then sends all entries in a single batch.
        /// </summary>
        public void BatchWrite(ArrayList cacheData)
        {
            Reset();
            ArrayList batchElements = new ArrayList();
            foreach (CacheData cache in cacheData)
            {                
                HexValue = cache.Data.HexValue;
                batchElements.AddRange(WriteBatchElements());
            }
            JTagLib.Current.HDT_DoBatch(batchElements);            
        }

        /// <summary>
        /// The data hex string comes first and the address second, so address bits are the
        /// low-order part of the combined value. The setter splits by data width: e.g. 64 data bits
        /// take the first 16 characters, and the rest go to the address. Substring throws if the
        /// string is shorter than that.
        /// </summary>
        public string HexValue
        {
            get
            {
                return m_data.StrValue + m_address.StrValue;
            }
            set
            {
                m_data.StrValue = value.Substring(0, m_data.ValueSizeInBits/4);
                m_address.StrValue = value.Substring(m_data.ValueSizeInBits/4);
            }
        }

        public int ValueSizeInBits 
        {
            get
            {
                return m_address.ValueSizeInBits + m_data.ValueSizeInBits;
            }
        }

        /// <summary>
        /// Data fields follow the m_addrFields address entries, and their bit positions are shifted
        /// up by the address width to match HexValue's layout. E.g. with a 40-bit address, a data
        /// field at bits 0–63 is reported at 40–103.
        /// </summary>
        public CacheDisplayField[] DisplayFields
        {
            get
            {
                CacheDisplayField[] displayFields = new CacheDisplayField[m_dispFields.Count];
                for (int fieldIndex = 0; fieldIndex < m_dispFields.Count; fieldIndex++)
                {
                    int offset = 0;
                    if (fieldIndex >= m_addrFields)
                    {
                        offset = m_address.ValueSizeInBits;
                    }
                    RegisterField registerField = (RegisterField)m_dispFields[fieldIndex];
                    displayFields[fieldIndex] = new CacheDisplayField(registerField.Name, registerField.Description, 
                                                    fieldIndex, registerField.StartBit+offset, registerField.EndBit+offset);
                }
                return displayFields;
            }
        }

        /// <summary>
        /// Unsubscribing with a new delegate instance works because delegates compare equal by
        /// target and method. If the read fails, the handler stays subscribed and retries on the
        /// next all-high event.
        /// </summary>
        private void OnDBReadyAssertedAll(DBReadyState state)
        {
            if (state == DBReadyState.ALL_HIGH)
            {
                try
                {
                    m_maxIndex = m_die.L2CacheSizeInKB;
                    m_die = null;
                    JTagOperation.OnDBReadyAssertedAll -= new JTagOperation.JTagOperationDelegate(OnDBReadyAssertedAll);
                }
                catch (Exception)
                {
                    Logger.log.Error("Unable to determine L2CacheSize");
                }
            }
        }
    }

    public class CacheArrayList
    {
        ArrayList m_cacheArrayList;

        public CacheArrayList()
        {
            m_cacheArrayList = new ArrayList();
        }

        private void Add(CacheArray ca)
        {
            m_cacheArrayList.Add(ca);
        }

        /// <summary>
        /// Linear search that returns the first array with the given id, or null if none matches.
        /// </summary>
        public CacheArray CacheArrayByID(int id)
        {
            foreach (CacheArray ca in m_cacheArrayList)
            {
                if (ca.ID == id)
                {
                    return ca;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds only the arrays whose record revision range contains revisionKey, inclusive at
        /// both ends. Each record's SeqId becomes the array id that the constructor checks against
        /// CACHES.
        /// </summary>
        public static CacheArrayList Create(RegisterList registers, int revisionKey, 
                                            DB.CacheArrayRec[] caRecs, Die die)
        {
            registers.RegByID("20000000112");
            CacheArrayList caList = new CacheArrayList();
            foreach (DB.CacheArrayRec caRec in caRecs)
            {
                if (revisionKey >= caRec.CPURev_Low && revisionKey <= caRec.CPURev_High)
                {
                    caList.Add(new CacheArray(caRec.SeqId, registers.RegByID(caRec.AddrRegister), 
                                            registers.RegByID(caRec.DataRegister), (ulong)caRec.ArrayID, caRec.Name, die));
                }
            }
            return caList;
        }
    }

    [Serializable]
    public class CacheData : ISerializable
    {
        /// <summary>
        /// This class encapsulates the concept of a cache value:  a bit numbered 0 is bit 0,
        /// byte numbered 0 is bit 0.
        /// </summary>

        HDTData m_value;
        /// <summary>
        /// Set only by SetXORData after a slave-path read; otherwise null.
        /// </summary>
        HDTData m_xorValue;
        /// <summary>
        /// Bit n of each mask tracks field n, so at most 64 fields are tracked. GetDataState gives
        /// the written mask precedence over the dirty mask.
        /// </summary>
        ulong m_dirtyFields;
        ulong m_writtenFields;

        public CacheData(String val, int bitSize)
        {
            m_value = new HDTData(val, bitSize);
            m_xorValue = null;
            m_dirtyFields = 0;
            m_writtenFields = 0;
        }

        public VALUE_STATUS GetDataState(int fieldNum)
        {
            VALUE_STATUS state = VALUE_STATUS.REFRESHED;

            if (((m_writtenFields >> fieldNum) & 1) == 1)
            {
                state = VALUE_STATUS.WRITTEN;
            }
            else if (((m_dirtyFields >> fieldNum) & 1) == 1)
            {
                state = VALUE_STATUS.DIRTY;
            }
            return state;
        }

        public void WriteDirty()
        {
            // Replaces the written mask with the dirty one, so fields written earlier that are not
            // dirty now report REFRESHED.
            m_writtenFields = m_dirtyFields;
            m_dirtyFields = 0;
        }

        public void WriteAll()
        {
            m_writtenFields = 0xffffffffffffffff;
            m_dirtyFields = 0;
        }

        public void SetDirty()
        {
            m_writtenFields = 0;
            m_dirtyFields = 0xffffffffffffffff;        
        }

        /// <summary>
        /// Marks one field dirty and clears its written bit; e.g. fieldNum 3 uses mask 0x8. C#
        /// takes ulong shift counts modulo 64, so field 64 maps back to bit 0.
        /// </summary>
        public void SetDirty(int fieldNum)
        {
            m_writtenFields &= ~((ulong)1 << fieldNum);
            m_dirtyFields |= ((ulong)1 << fieldNum);
        }

        public HDTData Data
        {
            get
            {
                return m_value;
            }
        }

        public HDTData XORData
        {
            get
            {
                return m_xorValue;
            }
        }

        public void SetXORData(string hexValue)
        {
            // Uses the main value's bit size, so the XOR value always has the same width.
            m_xorValue = new HDTData(hexValue, m_value.BitSize);
        }

        public bool IsDirty
        {
            get
            {
                return m_dirtyFields != 0;
            }
        }

        #region ISerializable Members

        // The special constructor is used to deserialize values. 
        public CacheData(SerializationInfo info, StreamingContext context)
        {
            // Reset the property value using the GetValue method.
            m_value = (HDTData)info.GetValue("CacheData_value", typeof(HDTData));
            // The XOR value is not part of the serialized state, so a deserialized instance has
            // null XORData. The key names must match those in GetObjectData.
            m_dirtyFields = (ulong)info.GetValue("CacheData_dirtyFields", typeof(ulong));
            m_writtenFields = (ulong)info.GetValue("CacheData_writtenFields", typeof(ulong));
        }

        // Method Used to implement ISerializable.
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Use the AddValue method to specify serialized values.
            info.AddValue("CacheData_value", m_value, typeof(HDTData));
            info.AddValue("CacheData_dirtyFields", m_dirtyFields, typeof(ulong));
            info.AddValue("CacheData_writtenFields", m_writtenFields, typeof(ulong));
        }

        #endregion
    }

    /// <summary>
    /// Describes one field for display: its slot in DisplayFields and its bit range within the
    /// combined data-then-address value.
    /// </summary>
    [Serializable]
    public class CacheDisplayField : ISerializable
    {
        private string m_name;
        private string m_description;
        private int m_startBit;
        private int m_endBit;
        private int m_fieldIndex;

        public CacheDisplayField(string name, string description, int fieldIndex, int startBit, int endBit)
        {
            m_name = name;
            m_description = description;
            m_fieldIndex = fieldIndex;
            m_startBit = startBit;
            m_endBit = endBit;
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        public string Description
        {
            get
            {
                return m_description;
            }
        }

        public int StartBit
        {
            get
            {
                return m_startBit;
            }
        }

        public int EndBit
        {
            get
            {
                return m_endBit;
            }
        }

        public int FieldIndex
        {
            get
            {
                return m_fieldIndex;
            }
        }
        
	#region ISerializable Members

        // The special constructor is used to deserialize values. 
        public CacheDisplayField(SerializationInfo info, StreamingContext context)
        {
            m_name = (string)info.GetValue("CacheDisplayField_name", typeof(string));
            m_description = (string)info.GetValue("CacheDisplayField_description", typeof(string));
            m_startBit = (int)info.GetValue("CacheDisplayField_startBit", typeof(int));
            m_endBit = (int)info.GetValue("CacheDisplayField_endBit", typeof(int));
            m_fieldIndex = (int)info.GetValue("CacheDisplayField_fieldIndex", typeof(int));
        }

        // Method Used to implement ISerializable.
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Use the AddValue method to specify serialized values.
            info.AddValue("CacheDisplayField_name", m_name, typeof(string));
            info.AddValue("CacheDisplayField_description", m_description, typeof(string));
            info.AddValue("CacheDisplayField_startBit", m_startBit, typeof(int));
            info.AddValue("CacheDisplayField_endBit", m_endBit, typeof(int));
            info.AddValue("CacheDisplayField_fieldIndex", m_fieldIndex, typeof(int));
        }

        #endregion
    }

    /// <summary>
    /// Array ids compared with CacheArray.ID; the constructor uses several of them to override
    /// index limits.
    /// </summary>
    public class CACHES 
    {
        public const int DCacheTagAArray = 1;
        public const int DCacheTagBArray = 2;
        public const int DCacheTagCArray = 3;
        public const int DCacheDataArray = 4;
        public const int DCacheEMAArray = 5;
        public const int DCacheL1TLBAArrayK7 = 6;
        public const int DCacheL1TLBAArray = 7;
        public const int DCacheL1TLBBArrayK7 = 8;
        public const int DCacheL1TLBBArray = 9;
        public const int DCacheL1TLBLinearArrayK7 = 10;
        public const int DCacheL2TLBArray = 11;
        public const int DCacheL2TLBPhysArrayK7 = 12;
        public const int DCacheL2TLBLinearArrayK7 = 13;
        public const int DCacheLRUArray = 14;
        public const int ICacheTagAArray = 15;
        public const int ICacheTagCArray = 16;                  
        public const int ICacheDataArray = 17;  
        public const int ICachePredecodeArray = 18;  
        public const int ICacheL1TLBLinearArrayK7 = 19;  
        public const int ICacheL1TLBPhysArrayK7 = 20;  
        public const int ICacheL1TLBArray = 21;  
        public const int ICacheL2TLBLinearArrayK7 = 22;  
        public const int ICacheL2TLBPhysArrayK7 = 23;  
        public const int ICacheL2TLBArray = 24;  
        public const int ICacheLRUArray = 25;
        public const int ICacheBranchSelector = 26;                 
        public const int ICacheBimodalCounter = 27;                 
        public const int ICacheBranchTarget  = 28;                 
        public const int ICacheBranchTarget2K7 = 29;
        public const int L2CacheTagArray = 30;                  
        public const int L2CacheDataArray = 31;          
        public const int L2CacheECCScrubArray = 32;          
        public const int PDCArray = 33;
        public const int PDCLRU = 34;
        public const int FlushFilter = 35;
    };
}
