using System;
using System.Runtime.Serialization;

namespace LANLETRA.HDT.HDTLib
{
	/// <summary>
	/// Binds the types named in a saved data file, allowing only what such files hold: the
	/// program's own types, built-in values, colours and the System.Collections collections, also
	/// as arrays and generic arguments. Any other type stops the load with a SerializationException.
	/// </summary>
	public class FormDataBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(typeName + ", " + assemblyName);
			if (type == null || !IsAllowed(type))
				throw new SerializationException("Not a type of this program's data: " + typeName);
			return type;
		}

		private static bool IsAllowed(Type type)
		{
			if (type.HasElementType)
				return IsAllowed(type.GetElementType());
			foreach (Type argument in type.GetGenericArguments())
			{
				if (!IsAllowed(argument))
					return false;
			}
			return type.Assembly == typeof(FormDataBinder).Assembly || type.IsPrimitive || type.IsEnum
				|| type == typeof(string) || type == typeof(System.Drawing.Color)
				|| (type.Namespace != null && type.Namespace.StartsWith("System.Collections"));
		}
	}
}
