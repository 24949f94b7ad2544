/*
 * Reads and writes one I/O port on a target node through JTagLib's HDT_Read and HDT_Write,
 * exposing the value through the ITargetValue members. The node comes from the General / IO Access
 * Node property, and its CPU mask is captured once in the constructor, so later property changes
 * don't affect existing instances. Each read or write first checks that the target asserts DBRdy.
 * Failed checks and caught access exceptions are recorded as flags in the warning code, and
 * DataState records the last successful operation.
 */
using System;

using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.HDTProperties;

namespace LANLETRA.HDT.Functions.IOAccess
{
  public class IOPort: ITargetValue
  {
    protected VALUE_STATUS m_dataState;
    /// <summary>
    /// Stays ulong.MaxValue until a read succeeds or a value is assigned.
    /// </summary>
    protected ulong m_portValue = ulong.MaxValue;
    protected ulong m_portAddress = 0;
    private int m_valueSize;
    protected REG_WARNING_CODE m_warningCode = REG_WARNING_CODE.ACCESS_OK;
    private ulong m_cpuMask;

    public ulong PortAddress
    {
      set { m_portAddress = value; }
    }

    public int AccessSize
    {
      set { m_valueSize = value; }
    }

    private ulong CPUMask
    {
      get 
      {
        // get node number from HDT Properties
        int nodeNumber = (int)LANLETRA.HDT.Functions.HDTProperties.PropertyPage.GetInt("General", "IO Access Node");
        
        // get the cpu mask for this node from the jtag library
         return JTagLib.Current.GetCpuMask(nodeNumber, 0); 
      }
    }
    
    //////////////// Constructor ////////////////////////
    public IOPort()
    {
      // This constructor leaves the port address and access size at 0 until the setters are used.
      DataState = VALUE_STATUS.INITIAL;
      m_cpuMask = CPUMask;
    }

    //////////////// Public Constructor ////////////////////////
    public IOPort(ulong portAddress, int accessSize)
    {
      m_valueSize = accessSize;
      m_portAddress = portAddress;
      DataState = VALUE_STATUS.INITIAL;
      m_cpuMask = CPUMask;
    }

    /// <summary>
    /// Resets the warning code on every call, so flags from earlier accesses are dropped.
    /// </summary>
    private bool IsValidAccess()
    {
      m_warningCode = REG_WARNING_CODE.ACCESS_OK;
      if(!JTagLib.Current.GetDBRdyAsserted(m_cpuMask))
      {
        m_warningCode |= REG_WARNING_CODE.DBRDY_LOW;
        return false;
      }
      return true;
    }

    ////////////////////// Local Functions //////////////////////////
    private bool ReadPort()
    {
      // read the register in hardware and put it in the deviceValue
      try
      {
        // The access size given to HDT_Read is the same number that ValueSizeInBits reports.
        Value = JTagLib.Current.HDT_Read(m_cpuMask,
          5, m_portAddress, (byte)m_valueSize);
        DataState = VALUE_STATUS.REFRESHED;
      }
      catch(Exception e)
      {
        m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
        Logger.log.Error(e.Message);
        return false;
      }
      return true;
    }

    private bool WritePort()
    {
      try
      {
        JTagLib.Current.HDT_Write(m_cpuMask,
          5, m_portAddress, (byte)m_valueSize, Value);
        DataState = VALUE_STATUS.WRITTEN;
      }
      catch(Exception e)
      {
        m_warningCode |= REG_WARNING_CODE.ACCESS_ERROR;
        Logger.log.Error(e.Message);
        return false;
      }
      return true;
    }

    public bool ReadTarget()
    {
      bool ret = false;
      if(IsValidAccess())
      {
        ret = ReadPort();
      }
      return ret;
    }

    public bool WriteTarget()
    {
      bool ret = false;
      if(IsValidAccess())
      {
        ret = WritePort();
      }
      return ret;
    }

    /// <summary>
    /// IsValidAccess runs again inside WriteTarget and ReadTarget. The read is skipped when the
    /// write fails, and the read's result is what is returned.
    /// </summary>
    public bool WriteReadTarget()
    {
      bool ret = false;
      if(IsValidAccess() && (WriteTarget()))
      {
        ret = ReadTarget();
      }
      return ret;
    }

    public int ValueSizeInBits
    {
      get
      {
        return m_valueSize;
      }
    }

    /// <summary>
    /// The width is one hex digit per four units of ValueSizeInBits, rounded up: 16 gives {0:X4}
    /// and 35 gives {0:X9}. The setter parses hex and throws on text that is not hex.
    /// </summary>
    public string StrValue
    {
      get
      {
        // format the return value as HEX
        string format = "{0:X" + ((ValueSizeInBits + 3) / 4) + "}";
        return String.Format(format,Value);
      }
      set
      {
        Value = Convert.ToUInt64(value,16);
      }
    }

    public ulong Value
    {
      get
      {
        return m_portValue;
      }

      set
      {
        m_portValue = value;
      }
    }

    public ACCESS_RIGHT AccessRight
    {
      get
      {
        return ACCESS_RIGHT.READWRITE;
      }
    }

    public virtual VALUE_STATUS DataState
    {
      get
      {
        return m_dataState;
      }
      set
      {
        m_dataState = value;
      }
    }

    public string Name
    {
      get
      {
        return "IOPort(" + this.StrValue + ")";
      }
    }
    public REG_WARNING_CODE WarningCode
    {
      get
      {
        return m_warningCode;
      }
    }

    /// <summary>
    /// A message is produced only when the code equals exactly one of the two flags; any other code
    /// yields an empty string.
    /// </summary>
    public string WarningMsg
    {
      get
      {
        string msg = "";
        if(m_warningCode == REG_WARNING_CODE.DBRDY_LOW)
        {
          msg = "The target is not in HDT mode!";
        }
        else if(m_warningCode == REG_WARNING_CODE.ACCESS_ERROR)
        {
          msg = "Unable to Access IO Port";
        }

        return msg;
      }
    }
  }
}
