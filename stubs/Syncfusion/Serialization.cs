// Stand-in for the Syncfusion Windows Forms library: the application-state serializer, a keyed
// store written to and read from a stream with BinaryFormatter. Our own code, written from the
// callers in this repository.
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Syncfusion.Runtime.Serialization
{
	public enum SerializeMode { BinaryFmtStream }

	// Keeps named objects; PersistNow writes them all to the stream, the first read loads them.
	public class AppStateSerializer
	{
		readonly Stream stream;
		Hashtable data;

		public AppStateSerializer(SerializeMode mode, object persistPath) { stream = persistPath as Stream; }

		Hashtable Data
		{
			get
			{
				if (data != null) return data;
				data = new Hashtable();
				try
				{
					if (stream != null && stream.CanRead && stream.Length > 0)
					{
						if (stream.CanSeek) stream.Position = 0;
						if (new BinaryFormatter().Deserialize(stream) is Hashtable h) data = h;
					}
				}
				catch (Exception) { }
				return data;
			}
		}

		public void SerializeObject(string key, object obj, bool flush) => Data[key] = obj;
		public object DeserializeObject(string key) => Data[key];

		public void PersistNow()
		{
			if (stream == null || !stream.CanWrite) return;
			if (stream.CanSeek) { stream.Position = 0; stream.SetLength(0); }
			new BinaryFormatter().Serialize(stream, Data);
			stream.Flush();
		}
	}
}
