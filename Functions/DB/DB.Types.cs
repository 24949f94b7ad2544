/*
 * Holds the record types that describe CPUs, registers, bit fields and their named values, plus a
 * helper that turns XML text or a DataSet into an object of a given type. Register and field
 * records are filled column by column from a DataRow, and the two register subtypes first run the
 * base RegisterRec row constructor and then read their own extra columns. Required columns are
 * cast directly, so a DBNull or differently typed value throws, while optional string columns are
 * copied only when they hold a string.
 */
using System;
using System.Text;
using System.Data;
using System.IO;
using LANLETRA.HDT.Functions.DataType;
using System.Xml;
using System.Xml.Serialization;

namespace LANLETRA.HDT.Functions.DB
{
    /// <summary>
    /// Shared message texts; the class holds only constants.
    /// </summary>
    public class ExceptionMessage
    {
        public const String NOT_SUPPORTED_K7 = "Target is not a supported 32-bit LANLETRA Sempron™ processor";
        public const String NOT_SUPPORTED_CPUID = "CPU ID not supported";
        public const String NOT_SUPPORTED_COMBINED_REG = "CombinationRegisterRec not supported";
        public const String FAILED_BUILT_DB = "Fail to build DataStore";
    }

    /// <summary>
    /// Deserializes XML into an object of the requested type; callers must cast the returned Object
    /// to that type.
    /// </summary>
    internal class XmlHelper
    {
        /// <summary>
        /// A new XmlSerializer is built for t on every call, and Deserialize throws
        /// InvalidOperationException when the XML does not fit t's serializable shape.
        /// </summary>
        public static Object Create(System.Type t, String xmlStr)
        {
            XmlSerializer serializer = new XmlSerializer(t);
            XmlReaderSettings settings = new XmlReaderSettings();
            // Turning off DTD processing and the resolver stops the XML from pulling in external
            // entities.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            Object s = serializer.Deserialize(XmlReader.Create(new StringReader(xmlStr), settings));
            return s;
        }

        /// <summary>
        /// Round-trips a DataSet through XML: its XML is written to memory, decoded as UTF-8 text
        /// and handed to the string overload, so the same reader settings apply. The DataSet's
        /// table and column names must line up with t's XML mapping for the fields to be filled.
        /// </summary>
        public static Object Create(System.Type t, System.Data.DataSet ds)
        {
            MemoryStream mStream = new MemoryStream();
            ds.WriteXml(mStream);
            string xmlData = System.Text.Encoding.UTF8.GetString(mStream.ToArray());
            Object o = Create(t, xmlData);

            return o;
        }
    }
        

    /// <summary>
    /// Plain data holder with only public fields and no constructor, so it has the default
    /// parameterless one.
    /// </summary>
    [Serializable]
    public class CpuRec
    {
        public String CPUId;
        public byte FamilyId;
        public byte RevId;
        public byte DieId;
        public byte Stepping;
        public Int16 NumPins;
        public byte NumCMPs;
        public String ProcName;
        public Int32 RevKey;

    }

    /// <summary>
    /// Describes one bit range, StartBit to EndBit, with its named values kept in FieldValues.
    /// </summary>
    [Serializable]
    public class FieldRec
    {
        public Int32 ID;
        public Int32 FieldId;
        public Int32 AccessRight;
        public string Name;
        public String Description;
        public Int32 StartBit;
        public Int32 EndBit;
        public byte BuildPrivilege;
        /// <summary>
        /// Starts as an empty array so loops over it work before values are attached; neither
        /// constructor fills it.
        /// </summary>
        public FieldValuesRec[] FieldValues = new FieldValuesRec[0];

        /// <summary>
        /// Builds a field without stored identifiers: ID and FieldId are 0, and Description is
        /// empty rather than null.
        /// </summary>
        public FieldRec(int accessRight, string name, int startBit, int endBit, byte buildPrivilege)
        {
            this.ID = 0;
            this.FieldId = 0;
            this.AccessRight = accessRight;
            this.Name = name;
            this.Description = "";
            this.StartBit = startBit;
            this.EndBit = endBit;
            this.BuildPrivilege = buildPrivilege;
        }

        public FieldRec(System.Data.DataRow row)
        {
            // Each direct cast needs the column to hold exactly a boxed Int32 or String; a DBNull
            // or another numeric type throws InvalidCastException.
            this.ID = (Int32)row["ID"];
            this.FieldId = (Int32)row["FieldId"];
            this.AccessRight = (Int32)row["AccessRight"];
            this.Name = (String)row["Name"];
            // A DBNull Description is not a string, so Description is left unchanged in that case
            // (null when read from a row).
            if (row["Description"] != null && (row["Description"] is String))
            {
                this.Description = (String)row["Description"];
            }
            this.StartBit = (Int32)row["StartBit"];
            this.EndBit = (Int32)row["EndBit"];
            // The column is read as a boxed Int32 and then narrowed, so values above 255 wrap
            // around.
            this.BuildPrivilege = (byte)(Int32)row["BuildPrivilege"];
        }
    }

    [Serializable]
    public class FieldValuesRec
    {
        public Int32 FieldID;
        public String Name;
        public String HexValue;

        /// <summary>
        /// All three columns are cast without a DBNull check, so a null value in any of them throws
        /// InvalidCastException.
        /// </summary>
        public FieldValuesRec(System.Data.DataRow row)
        {
            this.FieldID = (Int32)row["FieldID"];
            this.Name = (String)row["Name"];
            this.HexValue = (String)row["HexValue"];
        }
    }

    /// <summary>
    /// Describes one register with a low and high CPU revision value, its address and size, and its
    /// bit fields in SubFields.
    /// </summary>
    [Serializable]
    public class RegisterRec
    {
        public Int32 SeqId;
        public String RegUniID;
        public Int32 CPURev_Low;
        public Int32 CPURev_High;
        public String Name;
        public String Description;
        public String Address;
        public byte AccessRight;
        public Int32 ValueSizeInBits;
        public byte RegClass;
        public byte BuildPrivilege;
        public byte RegDependent;
        public Int32 FieldId;
        /// <summary>
        /// Empty by default; neither constructor fills it.
        /// </summary>
        public FieldRec[] SubFields = new FieldRec[0];

        /// <summary>
        /// Copies every argument as given; the CPURev_Hig parameter sets CPURev_High.
        /// </summary>
        public RegisterRec(Int32 SeqId, String RegUniID, Int32 CPURev_Low, Int32 CPURev_Hig, string Name, String Description, string Address, byte AccessRight, Int32 ValueSizeInBits, byte RegClass, byte BuildPrivilege, byte RegDependent, Int32 FieldId)
        {
            this.SeqId = SeqId;
            this.RegUniID = RegUniID;
            this.CPURev_Low = CPURev_Low;
            this.CPURev_High = CPURev_Hig;
            this.Name = Name;
            this.Description = Description;
            this.Address = Address;
            this.AccessRight = AccessRight;
            this.ValueSizeInBits = ValueSizeInBits;
            this.RegClass = RegClass;
            this.BuildPrivilege = BuildPrivilege;
            this.RegDependent = RegDependent;
            this.FieldId = FieldId;
        }

        public RegisterRec(DataRow row)
        {
            // SeqId and FieldId are not read from the row, so they stay 0.
            this.RegUniID = (string)row["RegUniID"];
            // Int columns must be boxed Int32. Description stays null when its column is DBNull,
            // unlike the other constructor, where it is whatever the caller passes.
            this.CPURev_Low = (int)row["CPURev_Low"];
            this.CPURev_High = (int)row["CPURev_High"];
            this.Name = (string)row["Name"];
            if (row["Description"] != null && (row["Description"] is string))
            {
                this.Description = (string)row["Description"];
            }
            this.Address = (string)row["Address"];
            // These columns must already be boxed bytes; a boxed int in them throws
            // InvalidCastException.
            this.AccessRight = (byte)row["AccessRight"];
            this.ValueSizeInBits = (int)row["ValueSizeInBits"];
            this.RegClass = (byte)row["RegClass"];
            this.BuildPrivilege = (byte)row["BuildPrivilege"];
            this.RegDependent = (byte)row["RegDependent"];
        }
    }

    /// <summary>
    /// Register record that also names up to four other registers in Reg0 to Reg3.
    /// </summary>
    [Serializable]
    public class CombinationRegisterRec : RegisterRec
    {
        public String Reg0;
        public String Reg1;
        public String Reg2;
        public String Reg3;

        /// <summary>
        /// The base constructor runs first, so the row must carry every RegisterRec column as well
        /// as Reg0 to Reg3.
        /// </summary>
        public CombinationRegisterRec(DataRow row)
            : base(row)
        {
            // Each Reg column is optional; DBNull leaves the field null.
            if (row["Reg0"] != null && (row["Reg0"] is string))
            {
                this.Reg0 = (string)row["Reg0"];
            }
            if (row["Reg1"] != null && (row["Reg1"] is string))
            {
                this.Reg1 = (string)row["Reg1"];
            }
            if (row["Reg2"] != null && (row["Reg2"] is string))
            {
                this.Reg2 = (string)row["Reg2"];
            }
            if (row["Reg3"] != null && (row["Reg3"] is string))
            {
                this.Reg3 = (string)row["Reg3"];
            }
        }
    }

    /// <summary>
    /// Register record that names up to six registers and carries a MiscFunction value.
    /// </summary>
    [Serializable]
    public class CompoundRegisterRec : RegisterRec
    {
        public String Register1;
        public String Register2;
        public String Register3;
        public String Register4;
        public String Register5;
        public String Register6;
        public Int32 MiscFunction;

        public CompoundRegisterRec(DataRow row)
            : base(row)
        {
            // Like the base Description, each RegisterN field stays null when its column is DBNull
            // or not a string.
            if (row["Register1"] != null && (row["Register1"] is string))
            {
                this.Register1 = (string)row["Register1"];
            }
            if (row["Register2"] != null && (row["Register2"] is string))
            {
                this.Register2 = (string)row["Register2"];
            }
            if (row["Register3"] != null && (row["Register3"] is string))
            {
                this.Register3 = (string)row["Register3"];
            }
            if (row["Register4"] != null && (row["Register4"] is string))
            {
                this.Register4 = (string)row["Register4"];
            }
            if (row["Register5"] != null && (row["Register5"] is string))
            {
                this.Register5 = (string)row["Register5"];
            }
            if (row["Register6"] != null && (row["Register6"] is string))
            {
                this.Register6 = (string)row["Register6"];
            }
            // The column must hold an Int16; it is widened to Int32 here.
            this.MiscFunction = (Int16)row["MiscFunction"];
        }
    }

    /// <summary>
    /// Plain data holder with public fields only and no constructor of its own, so it is filled by
    /// field assignment.
    /// </summary>
    [Serializable]
    public class CacheArrayRec
    {
        public Int32 SeqId;
        public Int32 CPURev_Low;
        public Int32 CPURev_High;
        public String Name;
        public String AddrRegister;
        public String DataRegister;
        public Int32 ArrayID;
    }

}
