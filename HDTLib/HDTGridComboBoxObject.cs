using System;
using System.Security.Permissions;
using System.Collections.Specialized;
using System.Collections;
using System.Runtime.Serialization;

using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.HDTLib
{
    /// <summary>
    /// Defines the HDT ComboBox control class unit data model.
    /// </summary>
    [Serializable]
    public class HDTGridComboBoxObject : HDTGridObject, ISerializable
    {
        #region Member Attributes
        
        private StringCollection m_descriptions;
        private Hashtable m_hexKeys;
        private Hashtable m_descKeys;

	    public HDTGridComboBoxObject(ITargetValue targetValue) : base(targetValue)
        {
            m_hexKeys = new Hashtable();
            m_descKeys = new Hashtable();
            m_descriptions = new StringCollection();
        }

        public HDTGridComboBoxObject(ISubField regField, HDTGridTextBoxObject regDisplay)
            : base(regField)
        {
            m_hexKeys = new Hashtable();
            m_descKeys = new Hashtable();
            m_descriptions = new StringCollection();
            if(regField.FieldValues.Count > 0)
            {
                // Populate the List and Hashtables
                foreach (Functions.DB.FieldValuesRec value in regField.FieldValues)
                {
                    AddValue(value.Name,value.HexValue);
                }
            }
            m_relatedGridObjects.Add(regDisplay);
        }

        #endregion

        #region Member methods
        public override HDTGridObject Copy()
        {
            // Copy shares the lookup tables and description list with the source by reference, so
            // a later AddValue on either object shows up in both.
            HDTGridComboBoxObject newObj = new HDTGridComboBoxObject(this.m_targetData);
            base.Copy(newObj);

            newObj.m_hexKeys = this.m_hexKeys;
            newObj.m_descKeys = this.m_descKeys;
            newObj.m_descriptions = this.m_descriptions;
            return newObj;
        }

        /// <summary>
        /// Adds a description and its HEX value to the list and lookup tables
        /// </summary>
        public void AddValue(string desc, string hexVal)
        {
            // Hashtable.Add throws on a duplicate key, so every hex value and every description
            // must be unique within one field.
            m_hexKeys.Add(hexVal, desc);
            m_descKeys.Add(desc, hexVal);
            m_descriptions.Add(desc);
        }
                
        #endregion

        #region Member Properties

        /// <summary>
        /// Return the value descriptions for the current test data field
        /// </summary>
        public StringCollection Descriptions
        {
            get { return m_descriptions; }
        }

        /// <summary>
        /// Set/Return the current combo description, accounts for differences
        /// between value and text for specific custom data field types.
        /// </summary>
        public String ComboBoxText
        {
            // Falls back to the raw stored value when it has no matching hex key, so an unknown
            // value still shows as its hex text.
            get
            {
                String txtVal = m_viewData;
                if(m_hexKeys != null && m_hexKeys.Contains(m_viewData))
                {
                    txtVal = (string)m_hexKeys[m_viewData];
                }
                return txtVal;
            }
            set
            {
                // Any text that is not a known description is ignored, leaving the value and state
                // as they were.
                if (m_descKeys.Contains(value))
                {
                    m_viewData = (String)m_descKeys[value];
                    this.DataState = VALUE_STATUS.DIRTY;
                    DataChanged();
                    RefreshView();
                }
            }
        }
	    
        /// <summary>
        /// Gets/Sets the current value
        /// </summary>
        public override String Data
        {
            get { return m_viewData; }
            set
            {
                // Only hex values already listed for this field are accepted, and anything else is
                // dropped without notice.
                if (m_hexKeys.Contains(value))
                {
                    m_viewData = value;
                    this.DataState = VALUE_STATUS.DIRTY;
                    DataChanged();
                    RefreshView();
                }
            }
        }

        /// <summary>
        /// Sets the view data in HEX equivalent format
        /// </summary>
        public override HDTGridObject FieldData
        {
            set
            {
                // The value is converted to hex through the field, and the incoming data state is
                // copied over as it is, without checking the value against the list.
                if (m_targetData is ISubField)
                {
                    // Take the input and convert to HEX string if necessary
                    m_viewData = (m_targetData as ISubField).GetFieldHexValue(value.Data);
                    this.DataState = value.DataState;
                    RefreshView();
                }
            }
        }
        #endregion

        #region Serialization
        /// <summary>
        /// The base restores the hex value into m_viewData; the description written by
        /// GetObjectData goes back into the lookup tables as that value's entry.
        /// </summary>
        public HDTGridComboBoxObject (SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            m_hexKeys = new Hashtable();
            m_descKeys = new Hashtable();
            m_descriptions = new StringCollection();
            AddValue((string)info.GetValue("HDTGridComboBoxObject_cbDescription", typeof(System.String)), m_viewData);
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The description is stored in place of the hex value, so the saved form holds
            // readable text.
            base.GetObjectData(info, context);

            // Convert the HEX data into description for this
            info.AddValue("HDTGridComboBoxObject_cbDescription", ComboBoxText);
        }

		#endregion
	}
}
