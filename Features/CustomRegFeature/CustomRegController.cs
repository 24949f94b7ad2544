/*
 * Keeps an ordered list of chosen registers and register fields that the user can edit, each
 * wrapped in a grid editor object, and moves their values between the editors, the hardware and
 * saved files. AddTargetValue is the only method that creates entries; it reuses an entry when
 * GetGridObject finds a match, and a field entry always gets its parent register entry first, so
 * the field editor can attach to that register's text box. Read and the write methods walk the
 * shared list and act on text box entries whose target is a Register. Saved entries come back
 * through RestoreData from two sources: the ControllerData setter, which keeps entries it cannot
 * resolve and sets reader mode, and LoadXmlFile, which drops them. CustomGridObject holds the
 * location keys (node, core, register ID, field name, or PCI bus/device/function/name) and the
 * value and default text that both serializers store.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.CustomRegFeature
{
	/// <summary>
	/// Owns one CustomizedDataControllerData whose m_regDetails list is the model; every action,
	/// GUI edit and save works on that list in its current order.
	/// </summary>
	public class CustomRegController : HDTLib.IHDTController
	{
		/// <summary>
		/// Replaced only by its own contents: the ControllerData setter copies into this instance
		/// and never swaps the reference.
		/// </summary>
		private CustomizedDataControllerData m_controllerData;

		#region Constructors

		public CustomRegController()
		{
			m_controllerData = new CustomizedDataControllerData();
		}

		#endregion Constructors
        
        #region Model

        /// <summary>
        /// Looks up an existing entry by CustomGridObject.Equals (node, core, register ID, field
        /// name). That key alone cannot tell apart PCI registers that share an ID, so when both the
        /// stored target and the requested register are PCIRegisters, bus, device, function and
        /// name must also match.
        /// </summary>
        private CustomGridObject GetGridObject(CustomGridObject regDetails, Register register)
        {
            CustomGridObject foundGridObj = null;
            // The loop stops at the first accepted match. A rejected PCI candidate leaves
            // foundGridObj null, so the search goes on. Example: two entries with the same ID on
            // bus 0 and bus 1; a lookup for bus 1 skips the first and returns the second.
            for (int i = 0; i < m_controllerData.m_regDetails.Count && foundGridObj == null; i++)
            {
                if (((CustomGridObject)m_controllerData.m_regDetails[i]).Equals(regDetails))
                {
                    object data = ((CustomGridObject)m_controllerData.m_regDetails[i]).GridObject.TargetData;
                    // Field entries target a RegisterField, so this step compares the field's
                    // owning register instead.
                    if (data is RegisterField)
                        data = (data as RegisterField).Register;

                    // If either side is not a PCIRegister, the Equals match alone is accepted.
                    if (data is PCIRegister && register is PCIRegister)
                    {
                        if ((data as PCIRegister).Device != (register as PCIRegister).Device || (data as PCIRegister).Bus != (register as PCIRegister).Bus || (data as PCIRegister).Function != (register as PCIRegister).Function || (data as PCIRegister).Name != register.Name)
                        {
                            foundGridObj = null;
                        }
                        else
                        {
                            foundGridObj = (CustomGridObject)m_controllerData.m_regDetails[i];
                        }
                    }
                    else
                    {
                        foundGridObj = (CustomGridObject)m_controllerData.m_regDetails[i];
                    }
                }
            }
            return foundGridObj;
        }

        /// <summary>
        /// Builds the display label from the PCI location. For example, a register named X at bus
        /// 0, device 31, function 3 gives "X (Bus 0 Dev31 Fun3)", with no space after Dev or Fun.
        /// </summary>
        public String GetName(PCIRegister pcireg)
        {
            return pcireg.Name + " (Bus " + pcireg.Bus + " Dev" + pcireg.Device + " Fun" + pcireg.Function + ")";
        }

        /// <summary>
        /// Fills the PCI location only when GetNodeCore returned -1 for both node and core and the
        /// register is a PCIRegister. These stored values are what RestoreData and ResetToDefault
        /// later use to look the register up again.
        /// </summary>
        private void SetPciLocation(CustomGridObject gridObj, int node, int core, Register register)
        {
            if (node == -1 && core == -1 && register is PCIRegister)
            {
                gridObj.Bus = (register as PCIRegister).Bus;
                gridObj.Dev = (register as PCIRegister).Device;
                gridObj.Fun = (register as PCIRegister).Function;
                gridObj.PciName = register.Name;
                gridObj.Devid = Platform.GetDeviceId(register as PCIRegister);
            }
        }

		/// <summary>
		/// Returns the entry for a whole register, adding it to the end of the list if it is not
		/// there yet. Calling it again for the same register returns the same object, with no
		/// duplicate.
		/// </summary>
		public CustomGridObject AddTargetValue(Register register) 
        {
            int node=-1, core=-1;
            // The node and core found here are part of the match key. The pair -1/-1 marks a
            // register that is reached by its PCI location, not through a node or core.
            Platform.Current.GetNodeCore(register, out node, out core);
			// This object is only a lookup key. It never goes into the list.
			CustomGridObject regDetails = new CustomGridObject(node, core, register.ID);
            CustomGridObject foundGridObj = GetGridObject(regDetails, register);

            if (foundGridObj == null)
            {
                foundGridObj = new CustomGridObject(node, core, register.ID);

                foundGridObj.GridObject = new HDTGridTextBoxObject(register);

                SetPciLocation(foundGridObj, node, core, register);
                // PCI registers get the bus/device/function label. Other registers keep the name
                // the GridObject setter copied from the text box editor.
                if (node == -1 && core == -1 && register is PCIRegister)
                {
                    foundGridObj.Name = GetName(register as PCIRegister);
                }
                m_controllerData.m_regDetails.Add(foundGridObj);
            }

            return foundGridObj;
        }

        /// <summary>
        /// Returns the entry for one register field, keyed by the field's Name. If the field is
        /// new, the parent register's entry is found or added first, because the field editor needs
        /// that register's text box to exist.
        /// </summary>
        public CustomGridObject AddTargetValue(LANLETRA.HDT.Functions.Registers.RegisterField regField)
        {
            LANLETRA.HDT.Functions.Registers.Register register = regField.Register as Register;
            int node = -1, core = -1;
            Platform.Current.GetNodeCore(register, out node, out core);
            CustomGridObject regDetails = new CustomGridObject(node, core, register.ID, regField.Name);
            CustomGridObject foundGridObj = GetGridObject(regDetails, register);                   
            
            if (foundGridObj == null)
            {
                // The parent register entry created here gets no PCI display label, unlike the
                // register overload above.
                CustomGridObject regGridObject = new CustomGridObject(node, core, register.ID);
                CustomGridObject regFound = GetGridObject(regGridObject, register);
                if (regFound == null)
                {
                    regFound = new CustomGridObject(node, core, register.ID);
                    regFound.GridObject = new HDTGridTextBoxObject(register);
                    SetPciLocation(regFound, node, core, register);
                    m_controllerData.m_regDetails.Add(regFound);
                }
                foundGridObj = new CustomGridObject(node, core, register.ID, regField.Name);
                SetPciLocation(foundGridObj, node, core, register);
                HDTGridTextBoxObject regTextBox = (HDTGridTextBoxObject)regFound.GridObject;
                // Chooses the editor from the field's shape: a 1-bit field gets a check box, a
                // field with listed values gets a combo box, and any other field gets a text box.
                // All three are bound to the register's text box.
                if (regField.ValueSizeInBits == 1)
                {
                    foundGridObj.GridObject = new HDTGridCheckBoxObject(regField, regTextBox);
                }
                else if (regField.FieldValues.Count > 0)
                {
                    foundGridObj.GridObject = new HDTGridComboBoxObject(regField, regTextBox);
                }
                else
                {
                    foundGridObj.GridObject = new HDTGridTextBoxObject(regField, regTextBox);
                }

                // Links the field editor to the register editor as a sub-field. The new entry goes
                // into the list after its parent, so it always sits later in the list than the
                // register entry.
                regTextBox.AddSubField(foundGridObj.GridObject);

                m_controllerData.m_regDetails.Add(foundGridObj);

            }
            return foundGridObj;
        }

		public ArrayList CustomGridObjects
		{
			get{return m_controllerData.m_regDetails;}
		}
		#endregion Model

		#region ACTIONS

		/// <summary>
		/// Asks each register-level text box entry to read its target. Other entries in the list
		/// are not touched here.
		/// </summary>
		public void Read()
		{
			foreach  (CustomGridObject regDetails in m_controllerData.m_regDetails)
			{
				if (regDetails.GridObject is HDTGridTextBoxObject)
				{
					if(regDetails.GridObject.TargetData is Register)
					{
						(regDetails.GridObject as HDTGridTextBoxObject).ReadTarget();
					}
				}
			}			
		}

		/// <summary>
		/// Writes only entries marked DIRTY. With forceRefresh it calls WriteReadTarget instead of
		/// WriteTarget.
		/// </summary>
		public void WriteChanges(bool forceRefresh)
		{
			foreach (CustomGridObject regDetails in m_controllerData.m_regDetails)
			{
				if (regDetails.GridObject is HDTGridTextBoxObject)
				{
					if(regDetails.GridObject.TargetData is Register && regDetails.GridObject.DataState == VALUE_STATUS.DIRTY)
					{
                        if(forceRefresh)
						    (regDetails.GridObject as HDTGridTextBoxObject).WriteReadTarget();
                        else
                            (regDetails.GridObject as HDTGridTextBoxObject).WriteTarget();
					}
				}
			}	
		}

        /// <summary>
        /// Same filter as WriteChanges but ignores DataState, so every qualifying register is
        /// written, whether edited or not.
        /// </summary>
        public void WriteAll(bool forceRefresh)
        {
            foreach (CustomGridObject regDetails in m_controllerData.m_regDetails)
            {
                if (regDetails.GridObject is HDTGridTextBoxObject)
                {
                    if (regDetails.GridObject.TargetData is Register)
                    {
                        if (forceRefresh)
                            (regDetails.GridObject as HDTGridTextBoxObject).WriteReadTarget();
                        else
                            (regDetails.GridObject as HDTGridTextBoxObject).WriteTarget();
                    }
                }
            }
        }

		#endregion ACTIONS

		#region CONTROLLER DATA

        /// <summary>
        /// True after loaded data did not match this controller or held entries that could not be
        /// resolved on the current platform. Only the binary deserialization constructor resets it
        /// to false.
        /// </summary>
        public bool ReaderMode
        {
            get { return m_controllerData.m_readerMode; }
        }

		/// <summary>
		/// Anything other than a CustomizedDataControllerData is ignored. Accepted data is copied
		/// into the existing instance, and its entries are rebuilt against the live platform.
		/// </summary>
		public ControllerData ControllerData
		{
			get{return m_controllerData;}
			set
			{
				if(value is CustomizedDataControllerData)
				{
					CustomizedDataControllerData customData = value as CustomizedDataControllerData;

					// Core counts and revision keys are adopted only when the base-class Equals
					// says the data matches; otherwise the controller switches to reader mode.
					if(m_controllerData.Equals(customData))
					{
						m_controllerData.m_coresPerNode = customData.m_coresPerNode;
						m_controllerData.m_revKeys = customData.m_revKeys;
					}
					else
					{
						m_controllerData.m_readerMode = true;
					}

					// Passes isBinary true, so saved entries that cannot be resolved are kept as
					// they are, not dropped.
					RestoreData(customData.m_regDetails, true);
				}
			}
		}
        #endregion CONTROLLER DATA

        #region GUI Action

        /// <summary>
        /// Moves the item and does not exchange two slots. ArrayList.Remove finds the object by
        /// reference, because CustomGridObject only overloads Equals and does not override it.
        /// </summary>
        private void Swap(int indexFrom, int indexTo)
        {
            object item = m_controllerData.m_regDetails[indexFrom];
            m_controllerData.m_regDetails.Remove(item);
            m_controllerData.m_regDetails.Insert(indexTo, item);
        }
        /// <summary>
        /// The index must be at least 1. For index 0, Insert is called with -1 and throws.
        /// </summary>
        public void MoveUp(int index)
        {
            Swap(index, index - 1);
        }

        /// <summary>
        /// The index must be below Count - 1, or the removal leaves too few slots for the Insert.
        /// </summary>
        public void MoveDown(int index)
        {
            Swap(index, index + 1);
        }
        
        public void Delete(int index)
        {
            m_controllerData.m_regDetails.RemoveAt(index);
        }

        public void Rename(int index, String name)
        {
            ((CustomGridObject)m_controllerData.m_regDetails[index]).Name = name;
        }

        public void Clear()
        {
            m_controllerData.m_regDetails.Clear();
        }

		/// <summary>
		/// Rebuilds the list from saved entries in saved order. Each entry is resolved to a live
		/// register or field and added through AddTargetValue, so the restored entries get fresh
		/// editors and come back without duplicates.
		/// </summary>
		private void RestoreData(ArrayList regList, bool isBinary)
		{
            Clear();
            Register foundRegister = null;
			for(int i=0; i<regList.Count; i++)
			{
                CustomGridObject cGridObject = (CustomGridObject)regList[i];
                // Node and core both -1 mean a PCI entry, to be found by bus, device, function and
                // name.
                if (cGridObject.Node == -1 && cGridObject.Core == -1)
                {
                    // A PCI entry with no stored location is skipped. This is the state that older
                    // binary data without PCI keys gets from the deserialization constructor's
                    // fallback.
                    if (cGridObject.Bus == -1 && cGridObject.Dev == -1 && cGridObject.Fun == -1 && cGridObject.PciName == string.Empty)
                        continue;
                    foundRegister = Platform.GetPlatformRegister(cGridObject.Bus, cGridObject.Dev, cGridObject.Fun, cGridObject.PciName);
                }
                else
                {
                    foundRegister = GetRegister(cGridObject.Node, cGridObject.Core, cGridObject.RegId);
                }

                if (foundRegister != null)
                {

                    // Even an entry saved for a field first makes sure its register entry exists,
                    // so the field has a text box to attach to.
                    CustomGridObject foundGridObj = AddTargetValue(foundRegister);
                    // An empty FieldId means a whole-register entry. The saved default, when there
                    // is one, takes priority over the saved value.
                    if (cGridObject.FieldId == string.Empty)
                    {
                        if (cGridObject.DefaultValue != string.Empty)
                            foundGridObj.GridObject.Data = cGridObject.DefaultValue;
                        else
                            foundGridObj.GridObject.Data = cGridObject.Value;
                        
                        foundGridObj.DefaultValue = cGridObject.DefaultValue;
                        foundGridObj.GridObject.Name = cGridObject.Name;
                        foundGridObj.Name = cGridObject.Name;
                    }
                    else
                    {
                        // The field is matched by its Name, the same string AddTargetValue stored
                        // as the field ID.
                        RegisterField foundField = GetRegisterField(foundRegister, cGridObject.FieldId);
                        if (foundField != null)
                        {
                            CustomGridObject foundFieldObj = AddTargetValue(foundField);
                            if (cGridObject.DefaultValue != string.Empty)
                                foundFieldObj.GridObject.Data = cGridObject.DefaultValue;
                            else
                                foundFieldObj.GridObject.Data = cGridObject.Value;
                        }
                        else if (isBinary)
                        {
                            // The unresolved saved entry is kept with its original GridObject from
                            // the binary stream, and reader mode is set so the caller can tell
                            // that some entries are not live.
                            m_controllerData.m_readerMode = true;
                            m_controllerData.m_regDetails.Add(cGridObject);
                        }
                    }

                }
                else if(isBinary)
                {
                    //Unknown register
                    m_controllerData.m_readerMode = true;
                    // A register not found on this platform is also kept as it was saved. From XML
                    // (isBinary false), such entries are dropped without notice.
                    m_controllerData.m_regDetails.Add(cGridObject);
                }
			}
		}

		/// <summary>
		/// Deserializes a CustomDataRoot from the stream and restores its Items, which replaces the
		/// current list. The Feature configuration in the file is not applied here.
		/// </summary>
		public void LoadXmlFile(FileStream fStream)
		{
			XmlSerializer ser = new XmlSerializer(typeof(CustomDataRoot));
			CustomDataRoot featureData = ser.Deserialize(fStream) as CustomDataRoot;
 			ArrayList regList = new ArrayList();
			regList.AddRange(featureData.m_cDataList);
            RestoreData(regList, false);
        }

        /// <summary>
        /// Resolves a register from node and core indices. Both set gives a per-core register, node
        /// only gives a per-node register, and node -1 gives null. Out-of-range indices also give
        /// null instead of throwing.
        /// </summary>
        private Register GetRegister(int node, int core, string regid)
        {
            Register reg = null;
            if (node != -1 && core != -1)
            {
                if (node < Platform.Current.NodeList.Count && core < (Platform.Current.NodeList[node] as Node).Cores.Count)
                reg = Platform.Current[node, core].RegisterArray.RegByID(regid);
            }
            else if (node != -1 && core == -1)
            {
                if(node < Platform.Current.NodeList.Count)
                    reg = Platform.Current[node].RegisterArray.RegByID(regid);
            }
            return reg;
        }

        /// <summary>
        /// Linear search by field name. Returns null for a null register or when no field matches.
        /// </summary>
        private RegisterField GetRegisterField(Register reg, string fieldid)
        {
            if(reg != null)
            {
                foreach (LANLETRA.HDT.Functions.Registers.RegisterField regField in reg.RegisterFields)
                {
                    if (regField.Name == fieldid)
                    {
                        return regField;
                    }

                }
            }
            return null;
        }

		/// <summary>
		/// Writes fRoot's configuration and every entry in list order as one CustomizedFeatureData
		/// document. Each entry's Value getter pulls the editor's current text, so the live values
		/// are saved.
		/// </summary>
		public void SaveAsXmlFile(StreamWriter sWriter, FeatureRoot fRoot)
		{
			XmlSerializer ser = new XmlSerializer(typeof(CustomDataRoot));
            CustomDataRoot featureRoot = new CustomDataRoot();
            featureRoot.m_configData = fRoot.Data;
			featureRoot.m_cDataList = (CustomGridObject[])m_controllerData.m_regDetails.ToArray(typeof(CustomGridObject));
			ser.Serialize(sWriter, featureRoot);
		}

		/// <summary>
		/// Captures each editor's current data as that entry's default. RestoreData and
		/// ResetToDefault later prefer these defaults over the saved values.
		/// </summary>
		public void SetDefaults()
		{
			foreach (CustomGridObject regDetails in m_controllerData.m_regDetails)
			{
		
					regDetails.DefaultValue = regDetails.GridObject.Data;

			}

		}

		/// <summary>
		/// Walks the current list and writes each entry's stored default back into its editor.
		/// Entries with an empty default keep their current data. Because every entry is already in
		/// the list, AddTargetValue returns existing objects here and adds none.
		/// </summary>
		public void ResetToDefault()
		{
			ArrayList regList = m_controllerData.m_regDetails;

            Register foundRegister = null;
			for(int i=0; i<regList.Count; i++)
			{
                CustomGridObject cGridObject = (CustomGridObject)regList[i];
                // Unlike RestoreData, this step does not skip PCI entries with no stored location
                // before the lookup.
                if (cGridObject.Node == -1 && cGridObject.Core == -1)
                {
                    foundRegister = Platform.GetPlatformRegister(cGridObject.Bus, cGridObject.Dev, cGridObject.Fun, cGridObject.PciName);
                }
                else
                {
                    foundRegister = GetRegister(cGridObject.Node, cGridObject.Core, cGridObject.RegId);
                }

                if (foundRegister != null)
                {
                    CustomGridObject foundGridObj = AddTargetValue(foundRegister);
                    if (cGridObject.FieldId == string.Empty)
                    {
                        if (cGridObject.DefaultValue != string.Empty)
                            foundGridObj.GridObject.Data = cGridObject.DefaultValue;
                        foundGridObj.DefaultValue = cGridObject.DefaultValue;
                    }
                    else
                    {
                        RegisterField foundField = GetRegisterField(foundRegister, cGridObject.FieldId);
                        if (foundField != null)
                        {
                            CustomGridObject foundFieldObj = AddTargetValue(foundField);
                            if (cGridObject.DefaultValue != string.Empty)
                                foundFieldObj.GridObject.Data = cGridObject.DefaultValue;
                        }
                    }

                }
			}
		}
        #endregion GUI Action

	}

    /// <summary>
    /// Root element of the XML file. The namespace must match when a file is loaded, or
    /// XmlSerializer rejects it.
    /// </summary>
    [XmlRootAttribute("CustomizedFeatureData", Namespace = "http://www.lanletra.com", IsNullable = false)]
    public class CustomDataRoot
    {
        [XmlElement("Feature")]
        public SelectionFeatureListConfigMembers m_configData;

        [XmlArray("Items")]
        public CustomGridObject[] m_cDataList;
    }
    
    /// <summary>
    /// Serialized two ways. XmlSerializer uses the public properties and the parameterless
    /// constructor. Binary formatting uses GetObjectData and the SerializationInfo constructor,
    /// which also store the live GridObject.
    /// </summary>
    [Serializable]
    public class CustomGridObject : ISerializable
    {             
        int m_node, m_core, m_bus, m_dev, m_fun;
        string m_devId, m_regId, m_fieldId, m_name, m_value, m_default, m_pciName;        
        LANLETRA.HDT.HDTLib.HDTGridObject m_gridObject;
        
        public CustomGridObject()
        {
            m_node = 0;
            m_core = 0;
            m_bus = -1;
            m_dev = -1;
            m_fun = -1;
            m_regId = "";
            m_fieldId = "";
            m_name = "";
            m_value = "";
            m_default = string.Empty;
            m_gridObject = null;
            m_devId = null;
            m_pciName = null;
        }

        /// <summary>
        /// Bus, device and function stay at the int default of zero here, not -1 as in the
        /// parameterless constructor, until SetPciLocation fills them.
        /// </summary>
        public CustomGridObject(int node, int core, string regId)
        {
            m_node = node;
            m_core = core;
            m_regId = regId;
            m_fieldId = "";
            m_default = string.Empty;
            m_devId = null;
        }

        public CustomGridObject(int node, int core, string regId, string fieldId)
        {
            m_node = node;
            m_core = core;
            m_regId = regId;
            m_fieldId = fieldId;
            m_default = string.Empty;
            m_devId = null;
        }

        /// <summary>
        /// Identity key used by GetGridObject. It ignores the PCI location, name and value, so PCI
        /// registers with the same ID compare equal.
        /// </summary>
        public bool Equals(CustomGridObject regDetails)
        {
            return m_node == regDetails.m_node && m_core == regDetails.m_core && m_regId == regDetails.m_regId && m_fieldId == regDetails.m_fieldId;
        }

        #region Properties


        [XmlElement("Bus")]
        public int Bus
        {
            get { return m_bus; }
            set { m_bus = value; }
        }

        [XmlElement("Dev")]
        public int Dev
        {
            get { return m_dev; }
            set { m_dev = value; }
        }

        [XmlElement("Fun")]
        public int Fun
        {
            get { return m_fun; }
            set { m_fun = value; }
        }

        [XmlElement("Node")]
		public int Node
		{
			get{return m_node;}
			set{m_node = value;}
		}

        [XmlElement("Core")]
		public int Core
		{
			get{return m_core;}
			set{m_core = value;}
		}

        [XmlElement("Devid")]
        public string Devid
        {
            get { return m_devId; }
            set { m_devId = value; }
        }


        /// <summary>
        /// Not written to XML. The setter ignores null and copies the editor's name and data into
        /// the entry, which overwrites any name set before.
        /// </summary>
        [XmlIgnore]
		public LANLETRA.HDT.HDTLib.HDTGridObject GridObject
		{
			get{return m_gridObject;}
			set
			{
				if(value != null)
				{
					m_gridObject = value;
					m_name = m_gridObject.Name;
					m_value = m_gridObject.Data;
				}
			}
		}

		[XmlElement("RegId")]
		public string RegId
		{
			get{return m_regId;}
			set{m_regId = value;}
		}

		[XmlElement("FieldId")]
		public string FieldId
		{
			get{return m_fieldId;}
			set{m_fieldId = value;}
		}

		[XmlElement("Name")]
		public string Name
		{
			get{return m_name;}
			set{m_name = value;}
		}

        [XmlElement("Value")]
		public string Value
		{
			// While an editor is attached, its data wins and is cached in m_value. A stored value
			// is returned only for entries with no editor.
			get
			{
				if(m_gridObject != null)
				{
					m_value = m_gridObject.Data;
				}
				return m_value;
			}
			set
            {
                m_value = value;
            }
		}

        [XmlElement("DefaultValue")]
		public string DefaultValue
		{
			get{return m_default;}
			set{m_default = value;}
		}

        [XmlElement("PciName")]
        public string PciName
        {
            get { return m_pciName; }
            set { m_pciName = value; }
        }
        #endregion Properties

        #region ISerializable Members

        /// <summary>
        /// Stores every field, the grid editor included, under names that match the deserialization
        /// constructor below.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("m_node", m_node);
            info.AddValue("m_core", m_core);
            info.AddValue("m_default", m_default);
            info.AddValue("m_devId", m_devId);
            info.AddValue("m_fieldId", m_fieldId);
            info.AddValue("m_regId", m_regId);
            info.AddValue("m_value", m_value);
            info.AddValue("m_name", m_name);
            info.AddValue("m_gridObject", m_gridObject);
            info.AddValue("m_bus", m_bus);
            info.AddValue("m_dev", m_dev);
            info.AddValue("m_fun", m_fun);
            info.AddValue("m_pciName", m_pciName);
        }

        /// <summary>
        /// Restores the fields stored by GetObjectData. The PCI keys are read inside a try block,
        /// because binary data saved without them makes GetValue throw SerializationException.
        /// </summary>
        public CustomGridObject(SerializationInfo info, StreamingContext context)
        {
            m_node = (int)info.GetValue("m_node", typeof(int));
            m_core = (int)info.GetValue("m_core", typeof(int));
            m_default = (string)info.GetValue("m_default", typeof(string));
            m_devId = (string)info.GetValue("m_devId", typeof(string));
            m_fieldId = (string)info.GetValue("m_fieldId", typeof(string));
            m_regId = (string)info.GetValue("m_regId", typeof(string));
            m_value = (string)info.GetValue("m_value", typeof(string));
            m_name = (string)info.GetValue("m_name", typeof(string));
            m_gridObject = (LANLETRA.HDT.HDTLib.HDTGridObject)info.GetValue("m_gridObject", typeof(LANLETRA.HDT.HDTLib.HDTGridObject));
            try
            {
                m_bus = (int)info.GetValue("m_bus", typeof(int));
                m_dev = (int)info.GetValue("m_dev", typeof(int));
                m_fun = (int)info.GetValue("m_fun", typeof(int));
                m_pciName = (string)info.GetValue("m_pciName", typeof(string));
            }
            catch (SerializationException)
            {
                // If any PCI key is missing, all four fall back together to "no PCI location",
                // which RestoreData then skips.
                m_bus = -1;
                m_dev = -1;
                m_fun = -1;
                m_pciName = string.Empty;
            }


        }

        #endregion
    }

	/// <summary>
	/// The binary-serialized controller state. Its entries are stored under a key unique to this
	/// controller, alongside the base ControllerData values.
	/// </summary>
	[Serializable]
    public class CustomizedDataControllerData : ControllerData
	{
		public ArrayList m_regDetails;

		public CustomizedDataControllerData()
		{
			m_regDetails = new ArrayList();
		}

		#region ISerializable members

		/// <summary>
		/// Reader mode is not restored from the stream. It starts false and is set again only when
		/// the restore finds entries it cannot resolve.
		/// </summary>
		public CustomizedDataControllerData(SerializationInfo info, StreamingContext context)
			:base(info, context)
		{
			m_regDetails = (ArrayList)info.GetValue("CustomController_regDetails", typeof(ArrayList));
            m_readerMode = false;
		}
	
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("CustomController_regDetails", m_regDetails);
		}

		#endregion ISerialize members
	}
}
