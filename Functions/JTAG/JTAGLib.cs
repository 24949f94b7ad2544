/*
 * Wraps a native JTAG driver handle in one lazily created instance. Current builds it on first
 * use: the constructor opens the device (by DeviceIndex if that is 0 or more, otherwise the
 * default device), caches the all-CPU mask and subscribes to property-page changes. Most methods
 * pass jtagHandle to a JTagLibWrapper call, throw JTagLibException when it returns nonzero, and
 * then call FixForDotNetBug.TurnOffFPException. Optional device features (CPU reset detect,
 * trigger in, first DBRdy node, trigger out on DBRdy) each have a Supported flag and, for most, an
 * Enabled flag. A Supported flag that has been cleared stays cleared for the life of the instance.
 * Close releases the handle and clears the instance, so the next Current opens the device again.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.Functions.JTAG
{
	public class JTagLib : IDisposable
	{
		/// <summary>
		/// A value of -1 opens the default device through JL_OpenDevice, and 0 or more opens that
		/// index through JL_OpenDeviceEx. It is read only in the constructor, so changing
		/// DeviceIndex affects only the next instance, after Close.
		/// </summary>
		private static int jtagIndex = -1;

		/// <summary>
		/// Used as the wildcard node and core for the all-CPU mask. A first-DBRdy-node result equal
		/// to this value is treated as having no valid node.
		/// </summary>
		const int ALL_NODES = 255;
		const int ALL_CORES = 255;
		/// <summary>
		/// Set by Create under a lock and reset to null by Close.
		/// </summary>
		static private JTagLib theInstance = null;

		/// <summary>
		/// Read and write op codes. They share the byte values 0 and 1 with OPTYPE_GET and
		/// OPTYPE_SET below.
		/// </summary>
		public const byte OPTYPE_READ = 0;
		public const byte OPTYPE_WRITE = 1;

		/// <summary>
		/// Op codes placed in FUNCCTRL.OpType and JL_CONFIG.OpType.
		/// </summary>
		public const byte OPTYPE_GET = 0;
		public const byte OPTYPE_SET = 1;
		public const byte OPTYPE_ENABLE = 2;
		public const byte OPTYPE_CLEAR = 3;

		/// <summary>
		/// ConfigValue choices sent with JL_CONFIG_SHERLOCK_HDT_NODE.
		/// </summary>
		public const byte SHERLOCK_GOLD = 0;
		public const byte SHERLOCK_TEST = 1;
		public const byte SHERLOCK_BOTH = 2;

		public delegate void JTagDelegate(object sender, JTagArgs e);

		/// <summary>
		/// Occurrs whenever HDT Mode is Entered. Parameter is CPU mask.
		/// </summary>
		public event JTagDelegate OnHDTOn;
		/// <summary>
		/// Occurrs whenever DRQ has been asserted. Parameter is CPU mask.
		/// </summary>
		public event JTagDelegate OnDBReq;
		/// <summary>
		/// Occurrs whenever HDT Mode is Exited. Parameter is CPU mask.
		/// </summary>
		public event JTagDelegate OnHDTOff;
		/// <summary>
		/// Occurrs whenever a single step command is issued.
		/// </summary>
		public event JTagDelegate OnSingleStep;

		/// <summary>
		/// Filled once in the constructor from GetCpuMask(ALL_NODES, ALL_CORES) and returned
		/// unchanged by AllCPUs.
		/// </summary>
		private ulong m_allCPUMask;

		/// <summary>
		/// Records whether CPU reset detection was last switched on in the device. DetectCPUReset
		/// compares it with the property so that a command is sent only when the two differ.
		/// </summary>
		private bool m_detectCPUResetEnabled;

		/// <summary>
		/// The Supported flags start true. Each one is cleared when a driver reply reports
		/// IsSupported of 0, and the feature is skipped from then on.
		/// </summary>
		private bool m_detectTriggerInSupported;
		private bool m_detectTriggerInEnabled;
		private bool m_firstNodeDBReadySupported;

		private bool m_detectCPUResetSupported;

		/// <summary>
		/// Starts true in the constructor, so the device is assumed to already have trigger out on
		/// DBRdy switched on.
		/// </summary>
		private bool m_triggerOutOnDBRdyEnabled;
		private bool m_triggerOutOnDBRdySupported;

		/// <summary>
		/// The devtype enumeration.
		/// </summary>
		DEVTYPE m_deviceType;

		/// <summary>
		/// The nativeHandle.
		/// </summary>
		private IntPtr jtagHandle;

		/// <summary>
		/// Opens the device, throws if the open fails or leaves a null handle, then sets up the
		/// feature flags and the polarity properties.
		/// </summary>
		private JTagLib()
		{
			OPENDEVICE_INFO odinfo = new OPENDEVICE_INFO();
			int retVal = -1;
			odinfo.DevType = JTagLibWrapper.JTAG_JLDEVICETYPE;
			odinfo.DevIndex = (byte)jtagIndex;
			// A non-negative index selects a specific device. Out-of-sync and USB errors get their
			// own exception types so that callers can tell them apart from other open failures.
			if (jtagIndex >= 0)
			{
				if ((retVal = JTagLibWrapper.JL_OpenDeviceEx(odinfo, ref jtagHandle)) != 0)
				{
					if (retVal == JTagLibWrapper.WIGGLER_OUT_OF_SYNC)
						throw new JTagLibExceptionOutOfSync("Unable to Open JTagLib.dll driver");
					if (retVal == JTagLibWrapper.JL_E_USB)
						throw new JTagLibExceptionUSBError("USB Device Error");
					else
						throw new JTagLibExceptionEx("Unable to Open JTagLib.dll driver");
				}
			}
			else if ((retVal = JTagLibWrapper.JL_OpenDevice(JTagLibWrapper.JTAG_JLDEVICETYPE, ref jtagHandle)) != 0)
			{
				if (retVal == JTagLibWrapper.WIGGLER_OUT_OF_SYNC)
					throw new JTagLibExceptionOutOfSync("Unable to Open JTagLib.dll driver");
				if (retVal == JTagLibWrapper.JL_E_USB)
					throw new JTagLibExceptionUSBError("USB Device Error");
				else
					throw new JTagLibException("Unable to Open JTagLib.dll driver");
			}

			// Even a zero return code is treated as a failure if it leaves jtagHandle null.
			if (jtagHandle == IntPtr.Zero)
			{
				throw new JTagLibException("Unable to get Native Handle.");
			}

			// This must come after the open, because GetCpuMask needs a valid jtagHandle.
			m_allCPUMask = GetCpuMask(ALL_NODES,ALL_CORES);

			m_detectCPUResetEnabled = false;

			m_detectTriggerInEnabled = false;

			m_firstNodeDBReadySupported = true;
			m_detectTriggerInSupported = true;
			m_detectCPUResetSupported = true;
			m_triggerOutOnDBRdySupported = true;
			// Because the enabled flag starts true, SetTriggerOutOnDBRdy sends nothing while the
			// property is true. It sends a disable only once the property reads false.
			m_triggerOutOnDBRdyEnabled = true;


			// The polarity properties hold the negation of the value read back. For example, a raw
			// polarity of 0 makes GetTrigInPolarity false, so "Trigger In Polarity Low" is set to
			// true.
			if (GetDeviceType() == DEVTYPE.POSSUM_USB_1 || GetDeviceType() == DEVTYPE.POSSUM_USB_2)
			{
				PropertyPage.SetBool("General", "Trigger In Polarity Low", !GetTrigInPolarity());
				PropertyPage.SetBool("General", "Trigger Out Polarity Low", !GetTrigOutPolarity());
			}

			// The handler is registered only after the polarity writes above, so those writes do
			// not loop back into SetTrigInPolarity or SetTrigOutPolarity through this instance.
			PropertyPage.OnPropertyChanged+= new PropertyPage.PropertyChangedDelegate(OnPropertyChanged);
			// Resets the device type cache so that the next GetDeviceType asks the driver again.
			m_deviceType = DEVTYPE.UNKNOWN;

			FixForDotNetBug.TurnOffFPException();
		}


		/// <summary>
		/// Returns the current instance of the JTagLib.
		/// </summary>
		public static JTagLib Current
		{
			// A cheap null check happens here first; Create then locks and checks again, so two
			// threads racing on first use still construct only one instance.
			get
			{
				if (theInstance == null)
				{
					Create();
				}
				return theInstance;
			}
		}

		private static JTagLib Create()
		{
			// The lock is taken on the type object, so this and any other code locking
			// typeof(JTagLib) exclude each other.
			lock (typeof(JTagLib))
			{
				if (theInstance == null)
				{
					theInstance = new JTagLib();
				}
				return theInstance;
			}

		}

		/// <summary>
		/// Lock the JTagLibDriver
		/// </summary>
		public static void LockDriver()
		{
			// A static method that needs no instance or handle. It throws when the driver returns
			// nonzero.
			int retVal = JTagLibWrapper.JL_LockDriver();
			if (retVal != 0)
			{
				throw new JTagLibException("Unable to lock JTagLib.dll driver");
			}
			FixForDotNetBug.TurnOffFPException();
		}

		public static void UnlockDriver()
		{
			int retVal = JTagLibWrapper.JL_UnlockDriver();
			if (retVal != 0)
			{
				throw new JTagLibException("Unable to unlock JTagLib.dll driver");
			}
			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		///	The Device Index
		/// </summary>
		public static int DeviceIndex
		{
			// Writing this does not reopen the current device. The new index is used the next time
			// an instance is constructed.
			get
			{
				return jtagIndex;
			}
			set
			{
				jtagIndex = value;
			}
		}

		/// <summary>
		/// Get the device type
		/// </summary>
		/// <returns>The Device Type</returns>
		public DEVTYPE GetDeviceType()
		{

			// The driver is queried only while the cache holds UNKNOWN. After one successful query
			// the value is reused.
			if (m_deviceType == DEVTYPE.UNKNOWN)
			{
				DEVICE_INFO devInfo = new DEVICE_INFO();
				int retVal = JTagLibWrapper.JL_GetDeviceInfo(jtagHandle, ref devInfo);
				if (retVal != 0)
				{
					throw new JTagLibException(jtagHandle);
				}
				FixForDotNetBug.TurnOffFPException();
				m_deviceType =  (DEVTYPE)devInfo.DevType;
			}
			return m_deviceType;
		}
		/// <summary>
		///Performs Function Control
		/// </summary>
		/// <param name="funcCtrl">Function Control Structure</param>
		/// <returns>true on success</returns>
		public bool HDT_FunctionControl(ref FUNCCTRL funcCtrl)
		{
			// This method does not throw. A failure is logged and returned as false. The struct is
			// passed by ref, so callers read IsSupported and CtrlValue from it afterwards.
			int retVal = JTagLibWrapper.HDT_FunctionControl(jtagHandle,ref funcCtrl);
			if (retVal !=0)
			{
				Logger.log.Error("HDT_FunctionControl: Type:"+funcCtrl.FuncType+" Oper:"+funcCtrl.OpType+" ret:"+retVal);
			}
			FixForDotNetBug.TurnOffFPException();
			Logger.log.Debug("JTAG FunctionControl ret:"+retVal+" Func:"+funcCtrl.FuncType+" Oper:"+funcCtrl.OpType+" Ctrl:"+funcCtrl.CtrlValue);
			return retVal==0;
		}

		/// <summary>
		/// Sets the Sherlock Configuration to the Test Chip
		/// </summary>
		/// <returns>true on success else false</returns>
		public bool SetSherlockTest()
		{
			// Returns only whether the driver call succeeded. No FP-exception call follows it
			// here.
			int retVal = 0;
			JL_CONFIG param = new JL_CONFIG();
			param.ConfigType = JTagLibWrapper.JL_CONFIG_SHERLOCK_HDT_NODE;
			param.OpType = OPTYPE_SET;
			param.ConfigValue = (ulong)SHERLOCK_TEST;

			retVal = JTagLibWrapper.JL_Configuration(jtagHandle, ref param);

			return retVal == 0;
		}

		/// <summary>
		/// Sets the Sherlock Configuration to the Gold Chip
		/// </summary>
		/// <returns>true on success else false</returns>
		public bool SetSherlockGold()
		{
			int retVal = 0;
			JL_CONFIG param = new JL_CONFIG();
			param.ConfigType = JTagLibWrapper.JL_CONFIG_SHERLOCK_HDT_NODE;
			param.OpType = OPTYPE_SET;
			param.ConfigValue = (ulong)SHERLOCK_GOLD;

			retVal = JTagLibWrapper.JL_Configuration(jtagHandle, ref param);

			return retVal == 0;
		}

		/// <summary>
		/// Gets the Sherlock Configuration
		/// </summary>
		public JL_CONFIG GetSherlockValue()
		{
			// The driver's return code is not checked. The struct is returned as the driver left
			// it.
			JL_CONFIG param = new JL_CONFIG();
			param.ConfigType = JTagLibWrapper.JL_CONFIG_SHERLOCK_HDT_NODE;
			param.OpType = OPTYPE_GET;
			param.ConfigValue = (ulong)0;

			JTagLibWrapper.JL_Configuration(jtagHandle, ref param);
			return param;
		}

		/// <summary>
		/// Sets the Sherlock configuration
		/// </summary>
		public bool SetSherlockValue(JL_CONFIG jlconfig)
		{
			// OpType is forced to SET, whatever the caller put in it.
			jlconfig.OpType = OPTYPE_SET;
			int retVal = JTagLibWrapper.JL_Configuration(jtagHandle, ref jlconfig);
			return retVal == 0;
		}

		/// <summary>
		/// Find First DBRdy Node.
		/// </summary>
		/// <returns>The Node Index else -1</returns>
		public int GetFirstDBReadyNode()
		{
			// -1 means no node: the feature is unsupported, the call failed, or the node is out of
			// range.
			int returnVal = -1;
			Logger.log.Debug("GetFirstDBReadyNode()");
			if (m_firstNodeDBReadySupported == true)
			{
				FUNCCTRL fctrl = new FUNCCTRL();
				fctrl.FuncType = (byte)FUNCTYPE.FIRST_DBRDY_NODE;
				fctrl.OpType = OPTYPE_GET;
				if (HDT_FunctionControl(ref fctrl))
				{
					returnVal = (int)fctrl.CtrlValue;
					// A reply of ALL_NODES or IsSupported 0 switches the feature off for good. For
					// example, with four nodes a reply of 2 is returned as 2, while a reply of 4
					// is logged and gives -1 but leaves the feature supported.
					if (fctrl.IsSupported == 0 || fctrl.CtrlValue == ALL_NODES)
					{
						returnVal = -1;
						m_firstNodeDBReadySupported =false;
					}
					else if	(Platform.Current.NodeList.Count <= returnVal)
					{
						Logger.log.Error("GetFirstDBReadyNode returned invalid node:"+returnVal);
						returnVal = -1;
					}
				}
			}
			Logger.log.Debug("GetFirstDBReadyNode()Node: "+returnVal);
			return returnVal;
		}

		/// <summary>
		/// Handles only four properties under "General". "Enter HDT on Trigger In" is not handled
		/// here; DetectTriggerIn reads it when trigger-in detection is next checked or cleared.
		/// </summary>
		private void OnPropertyChanged(PropertyPageArgs e)
		{
			if (e.Feature == "General")
			{
				if (e.Property.Name == "Enter HDT on CPU Reset")
				{
					this.DetectCPUReset();
				}
				else if (e.Property.Name == "Trigger Out on DBRdy")
				{
					this.SetTriggerOutOnDBRdy();
				}
				else if (e.Property.Name == "Trigger In Polarity Low")
				{
					this.SetTrigInPolarity(PropertyPage.GetBool("General", "Trigger In Polarity Low"));
				}
				else if (e.Property.Name == "Trigger Out Polarity Low")
				{
					this.SetTrigOutPolarity(PropertyPage.GetBool("General", "Trigger Out Polarity Low"));
				}
			}
		}

		/// <summary>
		/// Returns whether they JTAG unit in use supports resetting the target.
		/// </summary>
		/// <returns>True if the JTAG supports resetting the target i.e. LCCPod2.</returns>
		public bool IsResetTargetSupported()
		{
			// Always false.
			return	false;
		}

		public bool IsDetectCPUResetSupported()
		{
			// The flag is cleared before probing, so any failed step leaves it false. The probe
			// sends ENABLE and then CLEAR on a new struct and does not change
			// m_detectCPUResetEnabled. Once false, it is never probed again.
			if (m_detectCPUResetSupported)
			{
				m_detectCPUResetSupported = false;
				FUNCCTRL fctrl = new FUNCCTRL();
				fctrl.FuncType = (byte)FUNCTYPE.CPU_RESET_DETECT;
				fctrl.OpType = OPTYPE_ENABLE;
				if (HDT_FunctionControl(ref fctrl)
				    && fctrl.IsSupported > 0)
				{
					fctrl.OpType = OPTYPE_CLEAR;
					if (HDT_FunctionControl(ref fctrl)
					    && fctrl.IsSupported > 0)
					{
						m_detectCPUResetSupported = true;
					}
				}
			}
			return m_detectCPUResetSupported;
		}

		internal bool IsCPUResetDetected()
		{
			// First brings the device in line with the property. The device is read only if
			// detection is both wanted and enabled; any reported CtrlValue above 0 counts as a
			// detected reset.
			bool bResult = false;
			if (DetectCPUReset())
			{
				FUNCCTRL fctrl = new FUNCCTRL();
				fctrl.FuncType = (byte)FUNCTYPE.CPU_RESET_DETECT;
				fctrl.OpType = OPTYPE_GET;
				if (HDT_FunctionControl(ref fctrl))
				{
					if (fctrl.IsSupported > 0)
					{
						bResult = ((fctrl.CtrlValue) > 0);
					}
					else
					{
						// A GET reply without support switches the feature off, so later calls
						// skip it.
						m_detectCPUResetSupported = false;
					}
				}
			}

			return bResult;
		}

		internal bool IsTriggerInDetected()
		{
			bool bResult = false;
			// Follows the same pattern as IsCPUResetDetected, using TRIGGER_IN and its own flags.
			if (DetectTriggerIn())
			{
				FUNCCTRL fctrl = new FUNCCTRL();
				fctrl.FuncType = (byte)FUNCTYPE.TRIGGER_IN;
				fctrl.OpType = OPTYPE_GET;
				if (HDT_FunctionControl(ref fctrl))
				{
					if (fctrl.IsSupported > 0)
					{
						bResult = (fctrl.CtrlValue > 0);
					}
					else
					{
						m_detectTriggerInSupported = false;
					}
				}
			}

			return bResult;
		}

		/// <summary>
		/// Brings the device in line with the "Enter HDT on CPU Reset" property, sending ENABLE
		/// only when the property and m_detectCPUResetEnabled differ. It returns true only when the
		/// property is true and detection is on.
		/// </summary>
		private bool DetectCPUReset()
		{
			bool bSetProperty = PropertyPage.GetBool("General", "Enter HDT on CPU Reset");
			if (m_detectCPUResetSupported)
			{
				FUNCCTRL fctrl = new FUNCCTRL();
				fctrl.OpType = OPTYPE_ENABLE;
				fctrl.FuncType = (byte)FUNCTYPE.CPU_RESET_DETECT;

				if (bSetProperty == true && m_detectCPUResetEnabled == false)
				{
					// If the enable call fails, the flags stay unchanged, so the next call tries
					// again.
					fctrl.CtrlValue = 1;
					if (HDT_FunctionControl(ref fctrl))
					{
						if (fctrl.IsSupported > 0)
						{
							m_detectCPUResetEnabled = true;
							// The same struct is reused with OpType changed to CLEAR, so CtrlValue
							// is still 1.
							fctrl.OpType = OPTYPE_CLEAR;
							HDT_FunctionControl(ref fctrl);
						}
						else
						{
							m_detectCPUResetSupported = false;
						}
					}
				}
				else if (bSetProperty == false && m_detectCPUResetEnabled == true)
				{
					// The enabled flag is dropped whatever the disable call returns.
					fctrl.CtrlValue = 0;
					HDT_FunctionControl(ref fctrl);
					m_detectCPUResetEnabled = false;
					if (fctrl.IsSupported == 0)
					{
						m_detectCPUResetSupported = false;
					}
				}
			}
			return  bSetProperty == true && m_detectCPUResetEnabled == true;
		}

		private bool DetectTriggerIn()
		{
			// Same reconciliation as DetectCPUReset, applied to the "Enter HDT on Trigger In"
			// property.
			bool bSetProperty = PropertyPage.GetBool ("General", "Enter HDT on Trigger In");
			if (m_detectTriggerInSupported)
			{
				FUNCCTRL fctrl = new FUNCCTRL();
				fctrl.OpType = OPTYPE_ENABLE;
				fctrl.FuncType = (byte)FUNCTYPE.TRIGGER_IN;

				if (bSetProperty == true && m_detectTriggerInEnabled == false)
				{
					fctrl.CtrlValue = 1;
					if (HDT_FunctionControl(ref fctrl))
					{
						if (fctrl.IsSupported > 0)
						{
							m_detectTriggerInEnabled = true;
							fctrl.OpType = OPTYPE_CLEAR;
							HDT_FunctionControl(ref fctrl);
						}
						else
						{
							m_detectTriggerInSupported = false;
						}
					}
				}
				else if (bSetProperty == false && m_detectTriggerInEnabled == true)
				{
					fctrl.CtrlValue = 0;
					HDT_FunctionControl(ref fctrl);
					m_detectTriggerInEnabled = false;
					if (fctrl.IsSupported == 0)
					{
						m_detectTriggerInSupported = false;
					}
				}
			}
			return  bSetProperty == true && m_detectTriggerInEnabled == true;
		}

		private void ClearCPUResetDetect()
		{
			// If detection is not on yet, this only reconciles with the property and returns.
			// Turning it on there already issues a CLEAR, so no second CLEAR is sent.
			if (m_detectCPUResetSupported == true)
			{
				if (m_detectCPUResetEnabled == false)
				{
					DetectCPUReset();
					return;
				}
				// If detection is already on, this reconciles first. CLEAR is sent only if the
				// property still asks for detection.
				if (DetectCPUReset())
				{
					FUNCCTRL fctrl = new FUNCCTRL();
					fctrl.FuncType = (byte)FUNCTYPE.CPU_RESET_DETECT;
					fctrl.OpType = OPTYPE_CLEAR;
					HDT_FunctionControl(ref fctrl);
				}
			}
		}

		private void ClearTriggerInDetect()
		{
			// Same flow as ClearCPUResetDetect, applied to trigger in.
			if (m_detectTriggerInSupported == true)
			{
				if (m_detectTriggerInEnabled == false)
				{
					DetectTriggerIn();
					return;
				}
				if (DetectTriggerIn())
				{
					FUNCCTRL fctrl = new FUNCCTRL();
					fctrl.FuncType = (byte)FUNCTYPE.TRIGGER_IN;
					fctrl.OpType = OPTYPE_CLEAR;
					HDT_FunctionControl(ref fctrl);
				}
			}
		}
		private void ClearFirstDBReadyNode()
		{
			// The CLEAR result is not checked; a failure is only logged by HDT_FunctionControl.
			if (m_firstNodeDBReadySupported == true)
			{
				FUNCCTRL fctrl = new FUNCCTRL();
				fctrl.FuncType = (byte)FUNCTYPE.FIRST_DBRDY_NODE;
				fctrl.OpType = OPTYPE_CLEAR;
				HDT_FunctionControl(ref fctrl);
			}
		}
		public bool IsTriggerOutOnDBRdySupported()
		{
			// The probe resends the currently assumed state (1 if enabled, 0 if not), so it also
			// writes that state to the device. A failed call leaves the flag as it was.
			if (m_triggerOutOnDBRdySupported == true)
			{
				FUNCCTRL fctrl = new FUNCCTRL();
				fctrl.FuncType = (byte)FUNCTYPE.DBRDY_TRIGGER_OUT;
				fctrl.OpType = OPTYPE_ENABLE;
				if (m_triggerOutOnDBRdyEnabled == true)
				{
					fctrl.CtrlValue = 1;
				}
				else
				{
					fctrl.CtrlValue = 0;
				}
				if (HDT_FunctionControl(ref fctrl))
				{
					if (fctrl.IsSupported == 0)
					{
						m_triggerOutOnDBRdySupported = false;
					}
				}
			}
			return m_triggerOutOnDBRdySupported;
		}
		/// <summary>
		/// Same reconciliation as DetectCPUReset, but no CLEAR follows a successful enable. It
		/// returns true only when the property is true and the feature is on.
		/// </summary>
		public bool SetTriggerOutOnDBRdy()
		{
			bool bSetProperty = PropertyPage.GetBool("General", "Trigger Out on DBRdy");
			if (m_triggerOutOnDBRdySupported)
			{
				FUNCCTRL fctrl = new FUNCCTRL();
				fctrl.OpType = OPTYPE_ENABLE;
				fctrl.FuncType = (byte)FUNCTYPE.DBRDY_TRIGGER_OUT;
				if (bSetProperty == true && m_triggerOutOnDBRdyEnabled == false)
				{
					fctrl.CtrlValue = 1;
					if (HDT_FunctionControl(ref fctrl))
					{
						if (fctrl.IsSupported > 0)
						{
							m_triggerOutOnDBRdyEnabled = true;
						}
						else
						{
							m_triggerOutOnDBRdySupported = false;
						}
					}
				}
				else if (bSetProperty == false && m_triggerOutOnDBRdyEnabled == true)
				{
					fctrl.CtrlValue = 0;
					HDT_FunctionControl(ref fctrl);
					m_triggerOutOnDBRdyEnabled = false;

					if (fctrl.IsSupported == 0)
					{
						m_triggerOutOnDBRdySupported = false;
					}
				}
			}
			return  bSetProperty == true && m_triggerOutOnDBRdyEnabled == true;
		}

		
		/// <summary>
		/// inverted true writes 0 and false writes 1. For example, SetTrigInPolarity(true) writes
		/// 0, and GetTrigInPolarity then returns false. Through HDT_Configuration, a failure
		/// throws.
		/// </summary>
		public void SetTrigInPolarity(bool inverted)
		{
			int cfgType = (int)CFGTYPE.TRIG_IN_POLARITY;
			int opType = OPTYPE_SET;
			
			int value = (inverted==true)?0:1;
			
			HDT_Configuration((OPTYPE)opType, (CFGTYPE)cfgType, (ulong) value);
		}
		
		public void SetTrigOutPolarity(bool inverted)
		{
			int cfgType = (int)CFGTYPE.TRIG_OUT_POLARITY;
			int opType = OPTYPE_SET;
			
			int value = (inverted==true)?0:1;
			
			HDT_Configuration((OPTYPE)opType, (CFGTYPE)cfgType, (ulong) value);
		}
		
		/// <summary>
		/// Any nonzero raw value counts as true. cfgValue 0 is only the starting value that the
		/// driver replaces.
		/// </summary>
		public bool GetTrigInPolarity()
		{
			return HDT_Configuration(OPTYPE.READ, CFGTYPE.TRIG_IN_POLARITY, (ulong) 0) != 0;			
		}
		
		public bool GetTrigOutPolarity()
		{
			return HDT_Configuration(OPTYPE.READ, CFGTYPE.TRIG_OUT_POLARITY, (ulong)0) != 0;			
		}
		
		/// <summary>
		/// Runs in this order: CPU reset detect, trigger in, then first DBRdy node. Each step is
		/// skipped once its feature is marked unsupported.
		/// </summary>
		internal void ClearJTagSettings()
		{
			ClearCPUResetDetect();
			ClearTriggerInDetect();
			ClearFirstDBReadyNode();
		}
		/// <summary>
		/// cfgValue goes in through val, and val comes back as the driver left it. Reads use this
		/// as their result, and writes ignore it. Unlike HDT_FunctionControl, this throws on
		/// failure.
		/// </summary>
		public ulong HDT_Configuration(OPTYPE opType, CFGTYPE cfgType, ulong cfgValue)
		{
			ulong val = cfgValue;
			int retVal = JTagLibWrapper.HDT_Configuration(jtagHandle, (byte)opType, (byte)cfgType, ref val);
			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();
			return val;
		}

		/// <summary>
		/// Each get calls the driver again and throws on failure.
		/// </summary>
		public ulong Version
		{
			get
			{
				ulong val = 0;
				Logger.log.Debug("JTAG GetVersionInfo");
				int retVal = JTagLibWrapper.JTAG_GetVersionInfo(jtagHandle, ref val);
				if (retVal != 0)
				{
					throw new JTagLibException(jtagHandle);
				}
				FixForDotNetBug.TurnOffFPException();
				return val;
			}
		}

		public ulong AllCPUs
		{
			get
			{
				return m_allCPUMask;
			}
		}

		/// <summary>
		/// OutBits and numberOfBits go to the driver unchecked.
		/// </summary>
		public void ShiftOutInstruction(byte[] OutBits, int numberOfBits)
		{
			Logger.log.Debug("JTAG ShiftOutInst");
			int retVal = JTagLibWrapper.JTAG_ShiftOutInstruction(jtagHandle, OutBits, numberOfBits);

			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();
		}

		public byte[] ShiftOutInData(byte[] OutBits, int numberOfBits)
		{
			// The byte count rounds up: 12 bits gives (12+7)/8 = 2 bytes, and 0 bits gives an
			// empty array.
			byte[] inBits = new byte[(numberOfBits+7)/8];

			Logger.log.Debug("JTAG ShiftOutInData");
			int retVal = JTagLibWrapper.JTAG_ShiftOutInData(jtagHandle, OutBits, numberOfBits, inBits);

			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();
			return inBits;
		}

		/// <summary>
		/// Returns Connection Status
		/// </summary>
		/// <returns>true if connected and synced, false on no connection or no sync</returns>
		public bool ConnectToTarget()
		{
			// Reports status only and never throws. Only a driver return of 0 counts as connected.
			bool bReturn = false;
			int retVal = JTagLibWrapper.JTAG_ConnectedToTarget(jtagHandle);
			if (retVal == 0)
			{
				bReturn = true;
			}
			FixForDotNetBug.TurnOffFPException();
			return bReturn;
		}

		/// <summary>
		/// Reads one ID per node through core 0 of that node. The node count is a byte, so there
		/// are at most 255 entries; with no nodes an empty array is returned.
		/// </summary>
		public uint[] GetCpuIds()
		{
			byte nodeCount = 0;
			Logger.log.Debug("JTAG GetNumberOfNodes");

			int retVal = JTagLibWrapper.JTAG_GetNumberNodes(jtagHandle, ref nodeCount);
			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			uint [] cpuId = new uint[nodeCount];

			ulong cpuMask = 1;
			// The same buffer is passed to TAPCommand on every iteration and read afterwards, so
			// the value depends on the driver filling it in.
			byte[] convData = new byte[4];
			for (int i =0; i<cpuId.Length; i++)
			{
				cpuMask = GetCpuMask(i,0);
				TAPCommand(cpuMask, JLInstruction.READ_ADDR_XCHNG, convData, 32, false);
				// Takes bits 12 to 27 of the little-endian 32-bit word. For example, bytes 00 50
				// 34 12 give 0x5 + 0x340 + 0x2000 = 0x2345.
				cpuId[i] = Convert.ToUInt32(((convData[1]>>4) + (convData[2]<<4) + ((convData[3]&0x0F)<<12)));
			}
			FixForDotNetBug.TurnOffFPException();
			return cpuId;
		}

		/// <summary>
		/// Retrieve a single CPU mask.
		/// </summary>
		/// <param name="nodeIndex">The node Index.</param>
		/// <param name="coreIndex">The core Index</param>
		/// <returns>The Mask</returns>
		public ulong GetCpuMask(int nodeIndex, int coreIndex)
		{
			ulong cpuMask = 0;
			// Both indices are cast to byte, so 255 is the largest index that can be passed; the
			// constructor uses 255, 255 for all CPUs.
			int retVal = JTagLibWrapper.JTAG_GetCPUMask(jtagHandle, (byte)nodeIndex, (byte)coreIndex, ref cpuMask);
			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();
			return cpuMask;
		}

		public bool IsCoreEnabled(int nodeIndex, int coreIndex)
		{
			ulong cpuMask = 0;
			Logger.log.Debug("JTAG GetCoreEnabled");
			// The driver fills cpuMask, and any nonzero value counts as enabled.
			int retVal = JTagLibWrapper.JTAG_GetCoreEnabled(jtagHandle, (byte)nodeIndex, (byte)coreIndex, ref cpuMask);
			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();
			return cpuMask != 0;
		}


		internal void JTAG_ResetTAP()
		{
			Logger.log.Debug("ResetTAP");
			int retVal = JTagLibWrapper.JTAG_ResetTAP(jtagHandle);
			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		/// data is handed to the driver with numBits. GetCpuIds reads its result back from this
		/// buffer.
		/// </summary>
		public void TAPCommand(ulong cpuMask, byte command, byte[] data, ulong numBits, bool dataonly)
		{
			Logger.log.Debug("TAPCommand CPU:" + cpuMask + ", Command:" + command + ", numBits:" + numBits);
			int retVal = JTagLibWrapper.JTAG_TAPCommand(jtagHandle, cpuMask, command, numBits, data, dataonly);
			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		/// Reads the DBRdy line only. It logs only when the line is not asserted and does not
		/// compare against the cached core state.
		/// </summary>
		internal bool GetDBReadyState (ulong cpuMask)
		{
			bool bAssert = false;
			int retVal = JTagLibWrapper.HDT_GetDBRdyAsserted(jtagHandle, cpuMask, ref bAssert);
			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}

			if (bAssert == false)
				Logger.log.Debug("JTAG HDTGetDBRdyAsserted CPU:" + cpuMask + " state:" + bAssert);
			FixForDotNetBug.TurnOffFPException();
			return bAssert;
		}

		internal bool GetDBRdyAsserted (ulong cpuMask)
		{
			bool bAssert = false;
			int retVal = JTagLibWrapper.HDT_GetDBRdyAsserted(jtagHandle, cpuMask, ref bAssert);
			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}

			if (bAssert ==false)
				Logger.log.Debug("JTAG HDTGetDBRdyAsserted CPU:" + cpuMask + " State:" + bAssert);
			
			// When the cached DBReadyState of the matching core differs from the line just read,
			// JTagOperation.IsDBReadyAssertedAll(true) is called. No core for the mask means no
			// compare.
			Core core = Platform.Current.GetCore(cpuMask);
			if (core != null)
			{
				bool diff = bAssert^core.DBReadyState;
				if (diff)
					JTagOperation.IsDBReadyAssertedAll(true);
			}

			FixForDotNetBug.TurnOffFPException();
			return bAssert;
		}

		internal bool GetDBReqAsserted(ulong cpuMask)
		{
			bool bAssert = false;
			Logger.log.Debug("JTAG HDTGetDBReqAsserted CPU:" + cpuMask );
			int retVal = JTagLibWrapper.HDT_GetDBReqAsserted(jtagHandle, cpuMask, ref bAssert);
			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();
			return bAssert;
		}

		/// <summary>
		/// OnDBReq is raised after every successful call, whether asserted is true or false.
		/// </summary>
		internal void AssertDBReq (ulong cpuMask, bool asserted)
		{
			Logger.log.Debug("AssertDBReq CPU:" + cpuMask);
			int retVal = JTagLibWrapper.HDT_AssertDBReq(jtagHandle, cpuMask, asserted);
			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			if (OnDBReq != null)
			{
				OnDBReq(this, new JTagArgs(cpuMask));
			}
			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		/// OnHDTOn is raised only after the driver call succeeds.
		/// </summary>
		internal void EnterHDTMode (ulong cpuMask)
		{
			Logger.log.Debug ("HDT Enter CPU:" + cpuMask);
			int retVal = JTagLibWrapper.HDT_EnterHDTMode(jtagHandle, cpuMask);
			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			if (OnHDTOn != null)
			{
				OnHDTOn(this, new JTagArgs(cpuMask));
			}
			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		/// Events fire only after a successful driver call. Sub-functions ordered above RESUME
		/// raise no event.
		/// </summary>
		internal void HDT_Misc(ulong cpuMask, MISC_FUNCTION subFunction)
		{
			Logger.log.Debug("HDT Misc:" + subFunction + " CPU:" + cpuMask);
			int retVal = JTagLibWrapper.HDT_Misc(jtagHandle, cpuMask, (ulong)subFunction);
			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			// Any sub-function that orders at or below RESUME counts as leaving HDT mode, so this
			// depends on the order of the MISC_FUNCTION values. SINGLE_STEP is checked first.
			if (subFunction == MISC_FUNCTION.SINGLE_STEP)
			{
				if (OnSingleStep != null)
				{
					OnSingleStep(this, new JTagArgs(cpuMask));
				}
			}
			else if (subFunction <= MISC_FUNCTION.RESUME)
			{
				if (OnHDTOff != null)
				{
					OnHDTOff(this, new JTagArgs(cpuMask));
				}
			}
			FixForDotNetBug.TurnOffFPException();
		}

		public void NULLCommand (ulong cpuMask, ulong value)
		{
			Logger.log.Debug("NULLCommand CPU:" + cpuMask);
			int retVal = JTagLibWrapper.HDT_NULLCommand(jtagHandle, cpuMask, value);
			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();
		}

		/// <summary>
		/// The lock keeps execute and its result fetch together, so another thread on this instance
		/// cannot issue a command between them. It returns 0 when needResult is false.
		/// </summary>
		public ulong HDT_ExecuteCommand(ulong cpuMask, byte command, ulong data, bool needResult)
		{
            lock (this)
            {
                Logger.log.Debug("HDT ExecuteCommand:" + command + " CPU:" + cpuMask);
                int retVal = JTagLibWrapper.HDT_ExecuteCommand(jtagHandle, cpuMask, command, data);
                if (retVal != 0)
                {
                    throw new JTagLibException(jtagHandle);
                }
                if (needResult == true)
                {
                    ulong returnVal = 0;
                    Logger.log.Debug("HDT GetCommandResults CPU:" + cpuMask);
                    retVal = JTagLibWrapper.HDT_GetCommandResults(jtagHandle, cpuMask, ref returnVal);
                    if (retVal != 0)
                    {
                        throw new JTagLibException(jtagHandle);
                    }
                    FixForDotNetBug.TurnOffFPException();
                    return returnVal;
                }
            }
            FixForDotNetBug.TurnOffFPException();
			return 0;
		}
        /// <summary>
        /// An empty list returns an empty array without calling the driver. Otherwise the copied
        /// array is passed to the driver and returned to the caller.
        /// </summary>
        public BatchElement[] HDT_DoBatch(System.Collections.ArrayList batchElements)
        {

            BatchElement[] elements = new BatchElement[batchElements.Count];
            if (batchElements.Count > 0)
            {
                batchElements.CopyTo(elements);
                HDT_DoBatch(elements);
            }
            return elements;
        }

        /// <summary>
        /// A failure is logged but not thrown, so the caller gets the array back either way.
        /// </summary>
        private void HDT_DoBatch(BatchElement[] batchElements)
        {
            Logger.log.Debug("HDT DoBatch(): Length = " + batchElements.Length);
            int retVal = JTagLibWrapper.HDT_DoBatch(jtagHandle, batchElements, batchElements.Length);
            if (retVal != 0)
            {
                Logger.log.Error("HDT_DoBatch Failed");
            }
            FixForDotNetBug.TurnOffFPException();
        }

        public int HDT_FirstDBRdyNode()
        {
			Logger.log.Debug("HDT FirstDBRdyNode()");
			// Starts at ALL_NODES, and that value is mapped to 0, so a reply of "no node" and a
			// reply of node 0 both return 0.
			byte result = ALL_NODES;
			int retVal = JTagLibWrapper.HDT_FirstDBRdyNode(jtagHandle, ref result);
			if (retVal != 0)
            {
                throw new JTagLibException(jtagHandle);
            }
			if (result == ALL_NODES)
			{
				result = 0;
			}
			FixForDotNetBug.TurnOffFPException();
			Logger.log.Debug("HDT FirstDBRdyNode Complete");
			return result;
		}

		/// <summary>
		/// Returns the driver's code as is, without throwing. val is in/out.
		/// </summary>
		public int HDT_AtomicCommand(int atomicParam, int node, int core, int command, ulong parameter, ref ulong val)
		{
			int result = JTagLibWrapper.HDT_AtomicCommand(jtagHandle, atomicParam, node, core, command, parameter, ref val);
			FixForDotNetBug.TurnOffFPException();
			return result;
		}

		public void PulseTriggerOut()
		{
			// The result is not checked; HDT_FunctionControl only logs a failure.
			FUNCCTRL FuncCtrl = new FUNCCTRL();
			FuncCtrl.OpType = OPTYPE_SET;
			FuncCtrl.FuncType = (byte)FUNCTYPE.FORCE_TRIGGER_OUT;
			HDT_FunctionControl(ref FuncCtrl);
		}

		public byte[] RetrieveData(ulong cpuMask, int numberOfBits)
		{
			// Rounds up to whole bytes, the same way ShiftOutInData does.
			byte[] dataBits = new byte[(numberOfBits+7)/8];

			Logger.log.Debug("ScanRetrieveData CPU:" + cpuMask);
			int retVal = JTagLibWrapper.SCAN_RetrieveData(jtagHandle, cpuMask, dataBits, numberOfBits);
			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();
			return dataBits;
		}

		/// <summary>
		/// Issues a read to an address.
		/// </summary>
		/// <param name="cpuMask">The CPU to read from.</param>
		/// <param name="addrType">The Type of Address</param>
		/// <param name="regAddr">Address of the Register</param>
		/// <param name="sizeInBits">The size of the register in bits</param>
		public ulong HDT_Read(ulong cpuMask, byte addrType, ulong regAddr, byte sizeInBits)
		{
			ulong regValue = 0;
			// The log runs before the return code is checked, so a failed read is also logged,
			// with whatever regValue holds.
			int retVal = JTagLibWrapper.HDT_Read(jtagHandle, cpuMask, addrType, regAddr, sizeInBits, ref regValue);
            Logger.log.Debug("HDTRead CPU:" + String.Format("{0:X2}", cpuMask) + " Addr:" + string.Format("{0:X8}",regAddr) + " Val:" + string.Format("{0:X8}",regValue) );
			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();
			return regValue;
		}

		public uint HDT_ReadBlock(ulong cpuMask, byte addrType, ulong regAddr, uint sizeInBytes, byte[] dataBytes)
		{
			// The return code is ignored. The size the driver writes back into readSize is
			// returned, and dataBytes must hold sizeInBytes bytes.
			uint readSize = sizeInBytes;
			if (Logger.log.IsDebugEnabled == true)
			{
				string msg = String.Format(("HDTReadBlock CPU:{0:X2} Addr: {1:X}"), cpuMask, regAddr);
				Logger.log.Debug(msg);
			}
			JTagLibWrapper.HDT_ReadBlock(jtagHandle, cpuMask, addrType, regAddr, ref readSize, dataBytes);

			return readSize;
		}

		public uint HDT_WriteBlock(ulong cpuMask, byte addrType, ulong regAddr, uint sizeInBytes, byte[] dataBytes)
		{
			// The return code is ignored, and the size the driver writes back is returned.
			uint writeSize = sizeInBytes;
			Logger.log.Debug("HDTWriteBlock CPU:" + cpuMask + " Addr:" + regAddr);
			JTagLibWrapper.HDT_WriteBlock(jtagHandle, cpuMask, addrType, regAddr, ref writeSize, dataBytes);

			return writeSize;
		}

		public int USB_SendBulkData(byte Command, uint Count, uint Address, byte[] Data)
		{
			// Returns the driver's value directly, without checking it.
			int writeSize = JTagLibWrapper.USB_SendBulkData(jtagHandle, Command, Count, Address, Data);
			return writeSize;
		}

		public void HDT_Write(ulong cpuMask, byte addrType, ulong regAddr, byte sizeInBits, ulong regValue)
		{
			Logger.log.Debug("HDTWrite CPU:" + String.Format("{0:X2}", cpuMask) + " Addr:" + string.Format("{0:X8}",regAddr) + " Val:" + string.Format("{0:X8}",regValue) );
			int retVal = JTagLibWrapper.HDT_Write(jtagHandle, cpuMask, addrType, regAddr, sizeInBits, regValue);
			if (retVal != 0)
			{
				throw new JTagLibException(jtagHandle);
			}
			FixForDotNetBug.TurnOffFPException();
		}
		/// <summary>
		/// Clearing jtagHandle makes later calls return at once. Clearing theInstance makes Current
		/// open a new device with the current DeviceIndex. The close result is not checked.
		/// Removing a new delegate works because delegates compare equal by target and method.
		/// </summary>
		public void Close()
		{
			// Close (and clear reference to driver) since we no longer need it
			// (it will be reaccessed when needed).
			if (jtagHandle != IntPtr.Zero)
			{
				Logger.log.Debug("CloseDevice");
				int result = JTagLibWrapper.JL_CloseDevice(jtagHandle);
				jtagHandle = IntPtr.Zero;
				theInstance = null;
				FixForDotNetBug.TurnOffFPException();

				PropertyPage.OnPropertyChanged -= new PropertyPage.PropertyChangedDelegate(OnPropertyChanged);
			}
		}

		/// <summary>
		/// Suppressing finalization stops the finalizer from calling Close a second time.
		/// </summary>
		public void Dispose()
		{
			Close();
			GC.SuppressFinalize(this);
		}

		~JTagLib()
		{
			Close();
		}
	}
}
