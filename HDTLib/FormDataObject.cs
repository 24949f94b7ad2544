using System;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// What a feature window saves in layouts and feature files: its feature, its window name and
	/// its controller's data (null when the feature keeps none).
	/// </summary>
	[Serializable]
	public class FormDataObject : ISerializable
	{
		public string feature;
		public string formName;
		public ControllerData ControllerData;

		public FormDataObject(string featureName, string formName)
		{
			feature = featureName;
			this.formName = formName;
			ControllerData = null;
		}

		public FormDataObject(SerializationInfo info, StreamingContext context)
		{
			feature = info.GetString("FormDataObject_feature");
			formName = info.GetString("FormDataObject_formName");
			ControllerData = (ControllerData)info.GetValue("FormDataObject_ControllerData", typeof(ControllerData));
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("FormDataObject_feature", feature);
			info.AddValue("FormDataObject_formName", formName);
			info.AddValue("FormDataObject_ControllerData", ControllerData);
		}
	}
}
