/*
 * Keeps a script console's form state and a controller that records typed commands and runs
 * commands or script files through a script engine. The controller holds a history of up to 50
 * commands and one cursor, historyIndex, which addCommandString, the two navigation methods and
 * findCommandString all share and move. Commands and files are run through the public delegate
 * fields, which start out pointing at the controller's own methods, and results flow back through
 * the output and input delegates.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Resources;
using System.Threading;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.ScriptConsole
{
    /// <summary>
    /// Serializable form state: the history and console arrays, the script file name and the title,
    /// saved under "Script Console" and the form's Name.
    /// </summary>
    [Serializable]
    public class FrmScriptData : FormDataObject
    {
    	public String[] history;
    	public String[] console;
    	
    	public String fileName;
    	public String title;
    	
        public FrmScriptData(Form f) : base("Script Console", f.Name) {}
    }

    public class ScriptConsoleController : IHDTController
    {
    	// Constants
        private const int CommandHistorySize = 50;
    	
        // Variables
        public ExecuteCommandDelegate executeCommand;
        public ExecuteScriptFileDelegate executeScriptFile;
        private ArrayList commandHistory;
        /// <summary>
        /// Can sit one past the last entry: after addCommandString it equals Count, so
        /// getPreviousCommand lands on the newest command.
        /// </summary>
        private int historyIndex;
        private ScriptEngine scriptEngine;

        public delegate void ExecuteCommandDelegate(String command, ScriptOutputDelegate scriptOutput, ScriptInputDelegate scriptInput);
        public delegate void ExecuteScriptFileDelegate(String fileName, ScriptOutputDelegate scriptOutput, ScriptInputDelegate scriptInput);
        
        public ScriptConsoleController()
        {
            // Starts with room for the cap that addCommandString enforces.
            commandHistory = new ArrayList(CommandHistorySize);
            historyIndex = 0;
            scriptEngine = new ScriptEngine();
            // The public delegate fields can be swapped out; until then they call this class's
            // methods.
            executeCommand = ExecuteCommandString;
            executeScriptFile = ExecuteScriptFile;
        }

        public String getNextCommand()
        {
            String nextCommand = "";
            // An empty history returns "" and leaves the cursor unchanged.
            if (commandHistory.Count > 0)
            {
                historyIndex++;
                // Wraps forward. With [a,b,c] and the cursor at 3 after an add, the cursor goes to
                // 0 and returns "a".
                if (historyIndex >= commandHistory.Count)
                {
                    historyIndex = 0;
                }
                nextCommand = (String)commandHistory[historyIndex];
            }
            return nextCommand;
        }

        public String getPreviousCommand()
        {
            String prevCommand = "";
            if (commandHistory.Count > 0)
            {
                historyIndex--;
                if (historyIndex < 0)
                {
                    historyIndex = commandHistory.Count - 1;
                }
                prevCommand = (String)commandHistory[historyIndex];
            }
            return prevCommand;
        }

        public String findCommandString(String cmdSearch)
        {
            String foundCommand = "";
            if (commandHistory.Count == 0)
            {
                return foundCommand;
            }
            // Moves a one-past-end cursor onto the newest entry before searching.
            if ((historyIndex < 0) || (historyIndex >= commandHistory.Count))
            {
                historyIndex = commandHistory.Count - 1;
            }

            int currHistoryIndex = historyIndex;
            // Steps backward first and checks the starting entry last, so every entry is tried
            // once. With [ab,ac], the cursor at 2 and search "a", the cursor resets to 1, moves to
            // 0 and returns "b", the text after the prefix. The cursor stays on the match, so a
            // repeated call keeps searching older entries. When nothing matches, the cursor ends
            // where it began and "" is returned.
            do
            {
                historyIndex--;
                if (historyIndex < 0)
                {
                    historyIndex = commandHistory.Count - 1;
                }

                if (((String)commandHistory[historyIndex]).StartsWith(cmdSearch))
                {
                    foundCommand = ((String)commandHistory[historyIndex]).Substring(cmdSearch.Length);
                    break;
                }
            } while (currHistoryIndex != historyIndex);

            return foundCommand;
        }

        public void addCommandString(String cmd)
        {
            // At 50 entries the oldest one is dropped before the append.
            if (commandHistory.Count >= CommandHistorySize)
            {
                commandHistory.RemoveAt(0);
            }
            commandHistory.Add(cmd);
            historyIndex = commandHistory.Count;
        }

        public void ExecuteCommandString(String cmd, ScriptOutputDelegate scriptOutput, ScriptInputDelegate scriptInput)
        {
            // Lowers the priority of whichever thread calls this method.
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
            // Sends an empty output event, with done and error false, before the engine runs.
            scriptOutput(null, new ScriptOutputArgs());
            if (scriptEngine != null)
            {
                scriptEngine.ExecuteScriptCommand(cmd, scriptOutput, scriptInput);
            }
        }
        
        /// <summary>
        /// This overload passes no output or input delegates to the engine.
        /// </summary>
        public void ExecuteCommandString(String cmd)
        {
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
            if (scriptEngine != null)
            {
                scriptEngine.ExecuteScriptCommand(cmd);
            }
        }

        public void ExecuteScriptFile(String fileName, ScriptOutputDelegate scriptOutput, ScriptInputDelegate scriptInput)
        {
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
            scriptOutput(null, new ScriptOutputArgs());
            // Each file runs on its own engine, which is disposed afterwards, not on the shared
            // scriptEngine.
            using (ScriptEngine engine = new ScriptEngine())
            {
	            engine.ExecuteScriptFile(fileName, scriptOutput, scriptInput);
            }
        }
	}
}
