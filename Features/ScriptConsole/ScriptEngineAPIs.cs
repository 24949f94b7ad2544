using System;
using System.Windows.Forms;

namespace LANLETRA.HDT.Features.ScriptConsole
{
	/// <summary>
	/// Event object provided when the script engine calls out to the console with
	/// output text
	/// </summary>
	public class ScriptOutputArgs : EventArgs
	{
		public string scriptFile = "";
		public string command = "";
		public string output = "";
		public bool done = false;
		public bool error = false;
		/// <summary>
		/// done and error stay false, so the console treats this as an empty progress event.
		/// </summary>
		public ScriptOutputArgs()
		{
		}

		public ScriptOutputArgs(bool error)
		{
			// done is always true here, whatever error is.
			done = true;
			this.error = error;
		}

		public ScriptOutputArgs(string output)
		{
			this.output = output;
		}
	}

	/// <summary>
	/// Event object provided when the script engine calls out to the host (console)
	/// for user input
	/// </summary>
	public class ScriptInputArgs : EventArgs
	{
		/// <summary>
		/// This is the value the engine receives when the host sets no input.
		/// </summary>
		public string input = "0";
		public bool done = false;
		public bool error = false;
		public ScriptInputArgs()
		{
		}
	}

	/// <summary>
	/// Delegate type definition for output events
	/// </summary>
	public delegate void ScriptOutputDelegate(object sender, ScriptOutputArgs e);

	/// <summary>
	/// Delegate type definition for input events
	/// </summary>
	public delegate void ScriptInputDelegate(object sender, ScriptInputArgs e);

	/// <summary>
	/// Script Register read write callback
	/// </summary>

	public class ScriptRegisterArgs : ScriptOutputArgs
	{
		public String regName = null;
		public int regType, valHi, valLo, node, core;
		public bool readWrite, isRead;
		public ScriptRegisterArgs(string regName, int regType, int valHi, int valLo, int node, int core)
		{
			this.regName = regName;
			this.regType = regType;
			this.valHi = valHi;
			this.valLo = valLo;
			this.node = node;
			this.core = core;
		}
	}

	/// <summary>
	/// These signatures must match what the native engine calls; each callback shown returns 0 on
	/// success.
	/// </summary>
	internal delegate int SEOutputCallBack(string outputMessage);
	internal delegate int SEInputCallBack(ref string input);
	internal delegate int SEScriptDirCallBack(ref string input);
	internal delegate int SEHDTPerlVersionCallBack(ref string input);
	internal delegate void SEDiagCallBack(string diagPath, int node, int core);
	/// <summary>
	/// This type is used for both register reads and writes.
	/// </summary>
	internal delegate int SEReadRegisterCallBack(string regName, int regType, ref int hiVal, ref int lowVal, int node, int core);
}
