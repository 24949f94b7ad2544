using System;
using System.Collections;
using System.Runtime.CompilerServices;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.PCIDevices;

namespace LANLETRA.HDT.Functions.IOApicDevices
{
  /// <summary>
  /// Found devices go in one static list, which each new factory replaces.
  /// </summary>
  public class IOApicDeviceFactory
  {
    private PCIDeviceFactory m_pciDeviceFactory = null;
    private DeviceFoundEventHandler m_deviceFoundEvent = null;

    public event DeviceFoundEventHandler DeviceFoundEvent
    {
      // Synchronized so concurrent subscribers cannot lose each other's handlers.
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        m_deviceFoundEvent += value;
      }

      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        m_deviceFoundEvent -= value;
      }
    }

    public static ArrayList IOApicDeviceList
    {
      get {return IOApicDeviceFactory.m_ioApicDeviceList;}
    }

    public IOApicDeviceFactory()
    {
      m_pciDeviceFactory = new PCIDeviceFactory();
      m_ioApicDeviceList = new ArrayList();
    }
    
    public void GetLegacyIOApic()
    {
      try
      {
        // Writes index 1 to the index register, then checks that the data register keeps its value
        // after an inverted byte is written; an unchanged value counts as a present device.
        byte[] ioWinIndex = {0x01};
        byte[] regValue = new byte[4];

        JTagLib.Current.HDT_WriteBlock(1, JTagLibWrapper.ADDRTYPE_MEM, 0xFEC00000, 1, ioWinIndex);
        JTagLib.Current.HDT_ReadBlock(1, JTagLibWrapper.ADDRTYPE_MEM, 0xFEC00010, 4, regValue);

        byte firstVal = regValue[0];
        regValue[0] = (byte) ~regValue[0];
        JTagLib.Current.HDT_WriteBlock(1, JTagLibWrapper.ADDRTYPE_MEM, 0xFEC00010, 1, regValue);
        JTagLib.Current.HDT_ReadBlock(1, JTagLibWrapper.ADDRTYPE_MEM, 0xFEC00010, 4, regValue);
        if(firstVal == regValue[0])
        {
          AddDeviceToList("Legacy I/O APIC", 0xFEC00000);
        }
      }
      catch(Exception ex)
      {
        Logger.log.Error(ex.Message);
      }
    }

    public ArrayList GetIOApicDevices(int nodeNumber, int busNumber)
    {
      // intialize the ioapic base address return value
      ulong baseAddress = 0;
      try
      {
        // get cpu mask from PCIDeviceFactory
        ulong cpuMask = m_pciDeviceFactory.GetCpuMask(nodeNumber);
        
        // scan all possible devices
        for(int deviceNumber = 0; deviceNumber <= 31; deviceNumber++)
        {
          // scan all possible functions until we are done with this deivce
          for(int functionNumber = 0; functionNumber <= 7; functionNumber++)
          {
            // get the vendorID and deviceID for this function
            if (m_pciDeviceFactory.BusScan(cpuMask, busNumber, 
              deviceNumber, functionNumber, false, 0, ref baseAddress)
              && baseAddress != 0xffffffff)
            {

              // if this is an ioapic device then add it to our list
              GetBaseAddress(baseAddress, cpuMask, busNumber, 
                deviceNumber, functionNumber);
            }
          }
        }
      }
      catch(Exception ex)
      {
        Logger.log.Error(ex.Message);
        // Returns null on failure, not a partial list.
        return null;
      }
      return m_ioApicDeviceList;
    }

    private void GetBaseAddress(ulong didVid, ulong cpuMask, int busNumber, 
      int deviceNumber, int functionNumber)
    {
      // intialize the ioapic base address return value
      ulong baseAddress = 0;
      string deviceName = "";
      ulong pciRegisterOffset = 0x48;

      try
      {
        // check to see if this device is an ioapic device
        if(didVid == 0x74501022 || didVid == 0x74511022)
        {
          // this is an I/O APIC...get the base address
          if(functionNumber == 1)
          {
            m_pciDeviceFactory.BusScan(cpuMask, busNumber, 
                deviceNumber, functionNumber, true, pciRegisterOffset, 
                ref baseAddress);

            // Keeps the 4 KB aligned base, dropping the low 12 bits.
            baseAddress &= 0xFFFFF000;

            // set device description in list
            if(didVid == 0x74501022)
            {
              deviceName = "LANLETRA-8131 HyperTransport PCI-X Tunnel";
            }
            else
            {
              deviceName = "LANLETRA-8132 HyperTransport PCI-X 2.0 Tunnel";
            }

            AddDeviceToList(deviceName, baseAddress);
          }
        }
      }
      catch(Exception ex)
      {
        Logger.log.Error(ex.Message);
      }
    }
    
    private void AddDeviceToList(string deviceName, ulong baseAddress)
    {
      // don't scan anymore and add this device to our list
      IOApicDevice ioAd = new IOApicDevice(deviceName, baseAddress);
      // Subscribers are told before the device joins the list.
      if (m_deviceFoundEvent != null)
      {
        m_deviceFoundEvent(ioAd);
      }
      m_ioApicDeviceList.Add(ioAd);
    }

    //private data
    private static ArrayList m_ioApicDeviceList = null;
  }
}
