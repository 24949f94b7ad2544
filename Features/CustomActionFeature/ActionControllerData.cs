/*
 * Stores a controller's list of custom actions and carries it through .NET serialization alongside
 * the base controller fields. Both the writing method and the deserializing constructor use the
 * same "CustomActionController_list" key, so renaming it on one side only would break loading of
 * saved data.
 */
using System;
using System.Collections;
using LANLETRA.HDT.HDTLib;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.Features.CustomActionFeature
{
    [Serializable()]
    public class ActionControllerData : ControllerData, ISerializable
    {
        public System.Collections.ArrayList m_actionList;

        public ActionControllerData()
        {
            m_actionList = new ArrayList();
        }

        public ActionControllerData(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            m_actionList = (System.Collections.ArrayList)
                info.GetValue("CustomActionController_list", typeof(System.Collections.ArrayList));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("CustomActionController_list", m_actionList);
        }
    }
}
