/*
 * Holds one step of a custom action script: either a control step such as entering debug mode,
 * resuming or single-stepping, or a register step that reads, writes, sets or clears bits through
 * a grid object bound to a register. Register steps record node and core, or PCI bus, device,
 * function and name, so the register can be found again after loading. It serializes each field by
 * name, and the deserializing constructor accepts streams that lack the PCI fields. The value -1
 * for node, core, bus, device and function marks "not set".
 */
using System;
using System.Runtime.Serialization;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.CustomActionFeature
{
    [Serializable()]
    public class CustomAction : ISerializable
    {
        private int m_node;
        private int m_core;
        private int m_bus;
        private int m_dev;
        private int m_fun;
        private string  m_name;
        private string  m_value;   
        private string  m_regId;
        private string  m_devId;
        private string  m_default;
        private string  m_pciName;
        private Action  m_action;
        private HDTGridTextBoxObject m_gridObject;
        private RegisterAction m_regAction;

        public CustomAction()
        {
            InitializeVariables();
        }

        /// <summary>
        /// Used for control steps. The name and register ID stay null, and bus, device and function
        /// keep the int default of 0 rather than -1, because only the parameterless constructor
        /// sets them to -1.
        /// </summary>
        public CustomAction(Action action)
        {
            m_action = action;
            m_node = -1;
            m_core = -1;
            m_devId = string.Empty;
            m_default = null;
        }

        /// <summary>
        /// Used for register steps. The grid object starts with data "0". Bus, device and function
        /// stay 0 unless the caller fills them in for a PCI register.
        /// </summary>
        public CustomAction(Action action, Register register, int node, int core)
        {
            m_action = action;
            m_regId = register.ID;
            m_name = register.Name;
            m_node = node;
            m_core = core;

            // The grid object is bound to the live register. After loading it is rebuilt from the
            // stored node, core or PCI fields rather than being relied on as it was written.
            m_gridObject = new HDTGridTextBoxObject(register);
            m_gridObject.Data = "0";
            m_devId = string.Empty;
            m_default = null;
        }

        #region Properties

        public RegisterAction REGISTERACTION
        {
            get { return m_regAction; }
            set { m_regAction = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string ActionValue
        {
            get { return m_value; }
            set { m_value = value; }
        }


        public string DefaultValue
        {
            get { return m_default; }
            set { m_default = value; }
        }

        public string DevID
        {
            get { return m_devId; }
            set { m_devId = value; }
        }

        /// <summary>
        /// Two actions match when they have the same action kind and register ID. The node, core,
        /// name and value are ignored. This overloads Equals rather than overriding Equals(object),
        /// so collection lookups such as ArrayList.Remove still compare references.
        /// </summary>
        public Boolean Equals(CustomAction objAction)
        {
            return (m_action == objAction.m_action && m_regId == objAction.m_regId);
        }

        public HDTGridTextBoxObject GridObject
        {
            get { return m_gridObject; }
            set { m_gridObject = value; }
        }

        public Action GridAction
        {
            get { return m_action; }
        }

        public string RegID
        {
            get { return m_regId; }
        }

        public int Node
        {
            get { return m_node; }
        }

        public int Core
        {
            get { return m_core; }
        }

        public int Bus
        {
            get { return m_bus; }
            set { m_bus = value; }
        }

        public int Device
        {
            get { return m_dev; }
            set { m_dev = value; }
        }

        public int Function
        {
            get { return m_fun; }
            set { m_fun = value; }
        }

        public string PciName
        {
            get { return m_pciName; }
            set { m_pciName = value; }
        }

        #endregion

        #region Serialization/Deserialization
        //special form required for Serializing
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("m_node",   m_node);
            info.AddValue("m_core",   m_core);
            // Each key written here must match the key read in the deserializing constructor
            // below.
            info.AddValue("m_default",m_default);
            info.AddValue("m_devId",  m_devId);
            info.AddValue("m_regId",  m_regId);
            info.AddValue("m_value",  m_value);
            info.AddValue("m_name",   m_name);
            info.AddValue("m_gridObject", m_gridObject);
            info.AddValue("m_bus", m_bus);
            info.AddValue("m_dev", m_dev);
            info.AddValue("m_fun", m_fun);
            info.AddValue("m_action", m_action);
            info.AddValue("m_regAction", m_regAction);
            info.AddValue("m_pciName", m_pciName);
        }

        //Needed for deserialize
        public CustomAction(SerializationInfo info, StreamingContext context)
        {
            m_node = (int)info.GetValue("m_node", typeof(int));
            m_core = (int)info.GetValue("m_core", typeof(int));
            m_default = (string)info.GetValue("m_default", typeof(string));
            m_devId = (string)info.GetValue("m_devId", typeof(string));
            m_regId = (string)info.GetValue("m_regId", typeof(string));
            m_value = (string)info.GetValue("m_value", typeof(string));
            m_name = (string)info.GetValue("m_name", typeof(string));
            m_action = (Action)info.GetValue("m_action", typeof(Action));
            m_regAction = (RegisterAction)info.GetValue("m_regAction", typeof(RegisterAction));
            // These fields are always read, so a stream missing any of them throws here instead of
            // falling back.
            m_gridObject = (HDTGridTextBoxObject)info.GetValue("m_gridObject", typeof(HDTGridTextBoxObject));

            // SerializationInfo.GetValue throws SerializationException when a key is absent, which
            // is the case for streams written without the PCI fields.
            try
            {
                m_bus = (int)info.GetValue("m_bus", typeof(int));
                m_dev = (int)info.GetValue("m_dev", typeof(int));
                m_fun = (int)info.GetValue("m_fun", typeof(int));
                m_pciName = (string)info.GetValue("m_pciName", typeof(string));
            }
            catch (SerializationException)
            {
                // The fallback matches the "not set" sentinels from InitializeVariables. When node
                // and core are also -1, RestoreControllerData therefore skips the action instead
                // of looking up a PCI register.
                m_bus = -1;
                m_dev = -1;
                m_fun = -1;
                m_pciName = string.Empty;
            }

        }

        #endregion

        /// <summary>
        /// Sets the sentinel defaults used by the parameterless constructor. The action starts as
        /// an ENTER_HDT control step with a READ register action.
        /// </summary>
        private void InitializeVariables()
        {
            m_node = -1;
            m_core = -1;
            m_bus  = -1;
            m_dev  = -1;
            m_fun  = -1;
            m_devId = string.Empty;
            m_default = null;
            m_name = string.Empty;
            m_pciName = string.Empty;
            m_action = Action.ENTER_HDT; 
            m_regAction = RegisterAction.READ;
            m_gridObject = null;
            m_value = null;
            m_regId = null;
        }
    }
}
