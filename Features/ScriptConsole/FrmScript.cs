/*
 * Runs a text console on the first tab: the user types commands after a ">" prompt, and Enter
 * hands the finished line to ExecuteCommandString. That method handles load, list, run, save,
 * savehistory, clear, clearhistory, startrec, stoprec and exit on the form, and sends any other
 * line to the controller's executeCommand delegate, which runs asynchronously. Most menu items do
 * their work by writing a command line into the console and calling the same method, so menu
 * actions and typed commands share one path. Results come back through ScriptOutput and
 * ScriptInput, which move each call onto the UI thread. While a command runs, scriptState goes
 * from Starting to Working and then back to Idle, or to Canceled if the user stops it, and the
 * console stays read-only. ScriptInput holds the worker thread in a wait loop until the KeyPress
 * handler takes the user's Enter.
 */
using LANLETRA.HDT.HDTLib;
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Drawing.Printing;

namespace LANLETRA.HDT.Features.ScriptConsole
{
    [Serializable()]
    public class FrmScript : Form, IHDTForm, IHDTSaveable, IHDTPrintable
    {
        #region Enums
        /// <summary>
        /// Moves through its values as follows: Starting is set when work is dispatched, Working
        /// when the first non-final output arrives, and Canceled by the Stop menu item.
        /// ScriptOutput puts it back to Idle on the final or error message.
        /// </summary>
        private enum ScriptExecutionState : int
        {
            Idle = 0,
            Starting = 1,
            Working = 2,
            Canceled = 3
        };
        #endregion

        # region GUI Variables
        private TabPage tabPage1;
        private TabPage tabPage2;
        private RichTextBox tbHistory;
        private RichTextBox tbScript;
        private ContextMenu cmScript;
        private ContextMenu cmHistory;
        private MenuItem menuItem11;
        private MenuItem menuItem22;
        private MenuItem miScriptPaste;
        private MenuItem miScriptLoad;
        private MenuItem miScriptCopy;
        private MenuItem miHistoryCopy;
        private MenuItem miHistorySelectAll;
        private MenuItem miHistorySave;
        private TabControl tcScript;
        private MenuItem miScriptRun;
        private MenuItem miScriptStop;
        private MenuItem miConsolePrint;
        private MenuItem miConsoleSave;
        private MenuItem miConsoleSaveAs;
        private MenuItem miConsoleClear;
        private MenuItem miConsoleRecStart;
        private MenuItem miConsoleRecStop;
        private MenuItem menuItem1;
        private MenuItem menuItem2;
        private MenuItem miHistorySaveAs;
        private MenuItem miHistoryClear;
        private MenuItem miHistoryPrint;
        private MenuItem miHistoryRecStart;
        private MenuItem miHistoryRecStop;
        private MenuItem menuItem8;
        private MenuItem miScriptList;
        #endregion

        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Supplies the command history (add, previous, next, find) and the two asynchronous
        /// delegates that run a command or a script file.
        /// </summary>
        private ScriptConsoleController scController;

        /// <summary>
        /// When true, ScriptOutput copies each finished command, or the text of each finished
        /// script file, to the History tab.
        /// </summary>
        private bool recordingConsole;
        /// <summary>
        /// Empty means no file is loaded. It is set only by a successful LoadScriptFile and guards
        /// the list and run actions.
        /// </summary>
        private string loadedScriptFile;
        /// <summary>
        /// Holds the last path SaveText wrote for each box. While a path is empty, Save falls back
        /// to the Save As dialog.
        /// </summary>
        private String saveConsoleFile;
        private String saveHistoryFile;

        /// <summary>
        /// Used as the filter pattern and default extension of both save dialogs.
        /// </summary>
        private String PerlFileExt = ".pl";

        /// <summary>
        /// The worker thread, taken from the sender of the first non-final output. Stop aborts it,
        /// and it is cleared when the work finishes.
        /// </summary>
        private Thread scriptThread = null;
        private ScriptExecutionState scriptState;

        /// <summary>
        /// The line typed in answer to a script's request for input, handed to the waiting worker
        /// in ScriptInput.
        /// </summary>
        private string userInput;

        /// <summary>
        /// A string flag, "true" or "false", tested with Equals. ScriptInput sets it to "true" on
        /// the worker thread, and Enter in the KeyPress handler sets it back to "false", which ends
        /// the worker's wait.
        /// </summary>
        private String waitingForUserInput;

        /// <summary>
        /// Besides typing, recalling history with Up or Down and pasting set it to the length of
        /// the inserted text, and ScriptInput resets it to 0.
        /// </summary>
        private int charPosition = 0;

        /// <summary>
        /// The title set here replaces the one from the designer. The form starts Idle, with
        /// recording on and no loaded or save files.
        /// </summary>
        public FrmScript(String filename, ScriptConsoleController controller)
        {
            InitializeComponent();
            this.Text = "Script Console";

            loadedScriptFile = "";
            saveConsoleFile = "";
            saveHistoryFile = "";

            recordingConsole = true;

            scController = controller;

            scriptState = ScriptExecutionState.Idle;

            this.waitingForUserInput = "false";
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmScript));
            this.tcScript = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tbScript = new System.Windows.Forms.RichTextBox();
            this.cmScript = new System.Windows.Forms.ContextMenu();
            this.miScriptCopy = new System.Windows.Forms.MenuItem();
            this.miScriptPaste = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.miScriptLoad = new System.Windows.Forms.MenuItem();
            this.miScriptList = new System.Windows.Forms.MenuItem();
            this.miScriptRun = new System.Windows.Forms.MenuItem();
            this.miScriptStop = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.miConsolePrint = new System.Windows.Forms.MenuItem();
            this.miConsoleSave = new System.Windows.Forms.MenuItem();
            this.miConsoleSaveAs = new System.Windows.Forms.MenuItem();
            this.miConsoleClear = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.miConsoleRecStart = new System.Windows.Forms.MenuItem();
            this.miConsoleRecStop = new System.Windows.Forms.MenuItem();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.tbHistory = new System.Windows.Forms.RichTextBox();
            this.cmHistory = new System.Windows.Forms.ContextMenu();
            this.miHistoryCopy = new System.Windows.Forms.MenuItem();
            this.miHistorySelectAll = new System.Windows.Forms.MenuItem();
            this.menuItem22 = new System.Windows.Forms.MenuItem();
            this.miHistoryPrint = new System.Windows.Forms.MenuItem();
            this.miHistorySave = new System.Windows.Forms.MenuItem();
            this.miHistorySaveAs = new System.Windows.Forms.MenuItem();
            this.miHistoryClear = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.miHistoryRecStart = new System.Windows.Forms.MenuItem();
            this.miHistoryRecStop = new System.Windows.Forms.MenuItem();
            this.tcScript.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tcScript
            // 
            this.tcScript.Controls.Add(this.tabPage1);
            this.tcScript.Controls.Add(this.tabPage2);
            this.tcScript.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcScript.Location = new System.Drawing.Point(0, 0);
            this.tcScript.Name = "tcScript";
            this.tcScript.SelectedIndex = 0;
            this.tcScript.Size = new System.Drawing.Size(456, 273);
            this.tcScript.TabIndex = 0;
            this.tcScript.Click += new System.EventHandler(this.tcScript_Click);
            this.tcScript.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tcScript_KeyDown);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.tbScript);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(448, 247);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Console";
            // 
            // tbScript
            // 
            this.tbScript.BackColor = System.Drawing.Color.FromArgb(((byte)(64)), ((byte)(64)), ((byte)(64)));
            this.tbScript.ContextMenu = this.cmScript;
            this.tbScript.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbScript.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbScript.ForeColor = System.Drawing.Color.White;
            this.tbScript.Location = new System.Drawing.Point(0, 0);
            this.tbScript.Name = "tbScript";
            this.tbScript.Size = new System.Drawing.Size(448, 247);
            this.tbScript.TabIndex = 0;
            this.tbScript.Text = ">";
            this.tbScript.WordWrap = false;
            this.tbScript.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbScript_KeyDown);
            this.tbScript.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbScript_KeyPress);
            // 
            // cmScript
            // 
            this.cmScript.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miScriptCopy,
            this.miScriptPaste,
            this.menuItem11,
            this.miScriptLoad,
            this.miScriptList,
            this.miScriptRun,
            this.miScriptStop,
            this.menuItem1,
            this.miConsolePrint,
            this.miConsoleSave,
            this.miConsoleSaveAs,
            this.miConsoleClear,
            this.menuItem2,
            this.miConsoleRecStart,
            this.miConsoleRecStop});
            this.cmScript.Popup += new System.EventHandler(this.cmScript_Popup);
            // 
            // miScriptCopy
            // 
            this.miScriptCopy.Index = 0;
            this.miScriptCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
            this.miScriptCopy.Text = "Copy";
            this.miScriptCopy.Click += new System.EventHandler(this.miScriptCopy_Click);
            // 
            // miScriptPaste
            // 
            this.miScriptPaste.Index = 1;
            this.miScriptPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
            this.miScriptPaste.Text = "Paste";
            this.miScriptPaste.Click += new System.EventHandler(this.miScriptPaste_Click);
            // 
            // menuItem11
            // 
            this.menuItem11.Index = 2;
            this.menuItem11.Text = "-";
            // 
            // miScriptLoad
            // 
            this.miScriptLoad.Index = 3;
            this.miScriptLoad.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.miScriptLoad.Text = "Load Script File";
            this.miScriptLoad.Click += new System.EventHandler(this.miLoadScript_Click);
            // 
            // miScriptList
            // 
            this.miScriptList.Enabled = false;
            this.miScriptList.Index = 4;
            this.miScriptList.Text = "List Script File";
            this.miScriptList.Click += new System.EventHandler(this.miScriptList_Click);
            // 
            // miScriptRun
            // 
            this.miScriptRun.Enabled = false;
            this.miScriptRun.Index = 5;
            this.miScriptRun.Text = "Run Script File";
            this.miScriptRun.Click += new System.EventHandler(this.miScriptRun_Click);
            // 
            // miScriptStop
            // 
            this.miScriptStop.Index = 6;
            this.miScriptStop.Shortcut = System.Windows.Forms.Shortcut.CtrlB;
            this.miScriptStop.Text = "Stop Execution";
            this.miScriptStop.Click += new System.EventHandler(this.miScriptStop_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 7;
            this.menuItem1.Text = "-";
            // 
            // miConsolePrint
            // 
            this.miConsolePrint.Index = 8;
            this.miConsolePrint.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
            this.miConsolePrint.Text = "Print Console";
            this.miConsolePrint.Click += new System.EventHandler(this.miConsolePrint_Click);
            // 
            // miConsoleSave
            // 
            this.miConsoleSave.Index = 9;
            this.miConsoleSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.miConsoleSave.Text = "Save Console";
            this.miConsoleSave.Click += new System.EventHandler(this.miConsoleSave_Click);
            // 
            // miConsoleSaveAs
            // 
            this.miConsoleSaveAs.Index = 10;
            this.miConsoleSaveAs.Text = "Save Console As";
            this.miConsoleSaveAs.Click += new System.EventHandler(this.miConsoleSaveAs_Click);
            // 
            // miConsoleClear
            // 
            this.miConsoleClear.Index = 11;
            this.miConsoleClear.Text = "Clear Console";
            this.miConsoleClear.Click += new System.EventHandler(this.miConsoleClear_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 12;
            this.menuItem2.Text = "-";
            // 
            // miConsoleRecStart
            // 
            this.miConsoleRecStart.Enabled = false;
            this.miConsoleRecStart.Index = 13;
            this.miConsoleRecStart.Text = "Start Recording";
            this.miConsoleRecStart.Click += new System.EventHandler(this.StartRecording);
            // 
            // miConsoleRecStop
            // 
            this.miConsoleRecStop.Index = 14;
            this.miConsoleRecStop.Text = "Stop Recording";
            this.miConsoleRecStop.Click += new System.EventHandler(this.StopRecording);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.tbHistory);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(448, 247);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "History";
            // 
            // tbHistory
            // 
            this.tbHistory.BackColor = System.Drawing.Color.FromArgb(((byte)(64)), ((byte)(64)), ((byte)(64)));
            this.tbHistory.ContextMenu = this.cmHistory;
            this.tbHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbHistory.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbHistory.ForeColor = System.Drawing.Color.White;
            this.tbHistory.Location = new System.Drawing.Point(0, 0);
            this.tbHistory.Name = "tbHistory";
            this.tbHistory.ReadOnly = true;
            this.tbHistory.Size = new System.Drawing.Size(448, 247);
            this.tbHistory.TabIndex = 0;
            this.tbHistory.Text = "";
            this.tbHistory.WordWrap = false;
            // 
            // cmHistory
            // 
            this.cmHistory.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miHistoryCopy,
            this.miHistorySelectAll,
            this.menuItem22,
            this.miHistoryPrint,
            this.miHistorySave,
            this.miHistorySaveAs,
            this.miHistoryClear,
            this.menuItem8,
            this.miHistoryRecStart,
            this.miHistoryRecStop});
            this.cmHistory.Popup += new System.EventHandler(this.cmHistory_Popup);
            // 
            // miHistoryCopy
            // 
            this.miHistoryCopy.Index = 0;
            this.miHistoryCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
            this.miHistoryCopy.Text = "Copy";
            this.miHistoryCopy.Click += new System.EventHandler(this.miHistoryCopy_Click);
            // 
            // miHistorySelectAll
            // 
            this.miHistorySelectAll.Index = 1;
            this.miHistorySelectAll.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
            this.miHistorySelectAll.Text = "Select All";
            this.miHistorySelectAll.Click += new System.EventHandler(this.miHistorySelectAll_Click);
            // 
            // menuItem22
            // 
            this.menuItem22.Index = 2;
            this.menuItem22.Text = "-";
            // 
            // miHistoryPrint
            // 
            this.miHistoryPrint.Index = 3;
            this.miHistoryPrint.Text = "Print History";
            this.miHistoryPrint.Click += new System.EventHandler(this.miHistoryPrint_Click);
            // 
            // miHistorySave
            // 
            this.miHistorySave.Index = 4;
            this.miHistorySave.Text = "Save History";
            this.miHistorySave.Click += new System.EventHandler(this.miHistorySave_Click);
            // 
            // miHistorySaveAs
            // 
            this.miHistorySaveAs.Index = 5;
            this.miHistorySaveAs.Text = "Save History As";
            this.miHistorySaveAs.Click += new System.EventHandler(this.miHistorySaveAs_Click);
            // 
            // miHistoryClear
            // 
            this.miHistoryClear.Index = 6;
            this.miHistoryClear.Text = "Clear History";
            this.miHistoryClear.Click += new System.EventHandler(this.miHistoryClear_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 7;
            this.menuItem8.Text = "-";
            // 
            // miHistoryRecStart
            // 
            this.miHistoryRecStart.Index = 8;
            this.miHistoryRecStart.Text = "Start Recording";
            // 
            // miHistoryRecStop
            // 
            this.miHistoryRecStop.Index = 9;
            this.miHistoryRecStop.Text = "Stop Recording";
            // 
            // FrmScript
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(456, 273);
            this.Controls.Add(this.tcScript);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmScript";
            this.Text = "Script Console - PERL";
            this.Closed += new System.EventHandler(this.FrmScript_Closed);
            this.tcScript.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        public void LoadScript()
        {
            OpenFileDialog ofdRoll = new OpenFileDialog();
            ofdRoll.Filter = "Perl Refresh File (*.pl)|*.pl|All Files(*.*)|*.*";
            ofdRoll.InitialDirectory = ".";

            if (ofdRoll.ShowDialog() == DialogResult.OK)
            {
                // A file dialog can change the process's current directory, so it is reset to the
                // application folder before the command runs.
                Directory.SetCurrentDirectory(Application.StartupPath);
                // Replaces the whole last line, the prompt and anything typed, with the command
                // and a newline. Example: for "x\n>ab" the last line ">ab" has length 3 and
                // TextLength is 6, so characters 3 to 6 are replaced. The command then sits on the
                // line before the new empty last line, which is where ExecuteCommandString reads
                // it.
                int lastlinelength = tbScript.Lines[tbScript.Lines.Length - 1].Length;
                tbScript.Select(tbScript.TextLength - lastlinelength, lastlinelength);
                tbScript.SelectedText = ">load " + ofdRoll.FileName + Environment.NewLine;

                ExecuteCommandString();
            }
        }

        public void RunScript()
        {
            // Does nothing when no file is loaded; otherwise it types ">run file" into the console
            // and executes it like a typed line.
            if (loadedScriptFile.Length > 0)
            {
                int lastlinelength = tbScript.Lines[tbScript.Lines.Length - 1].Length;
                tbScript.Select(tbScript.TextLength - lastlinelength, lastlinelength);
                tbScript.SelectedText = ">run " + loadedScriptFile + Environment.NewLine;

                ExecuteCommandString();
            }

        }

        public void SetFocusOnScriptWindow()
        {
            // Acts only while the Console tab is selected.
            if (tcScript.SelectedIndex == 0)
            {
                tbScript.Focus();

                // if the console has only a > prompt, then put the cursor at the end of it
                if (tbScript.TextLength <= 1)
                {
                    // Rebuilding an empty console, or one holding only ">", leaves the caret after
                    // the prompt, because AppendText puts the caret at the end.
                    tbScript.Clear();
                    tbScript.AppendText(">");
                }

            }
        }

        private void tcScript_Click(object sender, EventArgs e)
        {
            SetFocusOnScriptWindow();
        }

        private void FrmScript_Closed(object sender, EventArgs e)
        {
            this.Text = "Done";
        }

        private void miLoadScript_Click(object sender, EventArgs e)
        {
            LoadScript();
        }

        private void miScriptList_Click(object sender, EventArgs e)
        {
            // Types ">list file" into the console so the file's text is listed below it; does
            // nothing when no file is loaded.
            if (loadedScriptFile.Length > 0)
            {
                int lastlinelength = tbScript.Lines[tbScript.Lines.Length - 1].Length;
                tbScript.Select(tbScript.TextLength - lastlinelength, lastlinelength);
                tbScript.SelectedText = ">list " + loadedScriptFile + Environment.NewLine;

                ExecuteCommandString();
            }
        }

        private void miScriptRun_Click(object sender, EventArgs e)
        {
            if (loadedScriptFile.Length > 0)
            {
                RunScript();
            }
        }

        private void cmScript_Popup(object sender, EventArgs e)
        {
            // Determine if there is any text in the Clipboard to paste into the text box.
            IDataObject iData = Clipboard.GetDataObject();

            // Depending on the format of the data, enable or disable the Paste menu item.
            miScriptPaste.Enabled = iData != null && iData.GetDataPresent(DataFormats.Text);

            // Enable/Disable copy based on the selection length
            if (tbScript.SelectionLength == 0)
            {
                miScriptCopy.Enabled = false;
            }
            else
            {
                miScriptCopy.Enabled = true;
            }
        }

        private void miScriptPaste_Click(object sender, EventArgs e)
        {
            PasteScriptText();
        }

        private void miScriptCopy_Click(object sender, EventArgs e)
        {
            tbScript.Copy();
        }

        private void miHistoryCopy_Click(object sender, EventArgs e)
        {
            tbHistory.Copy();
        }

        private void miHistorySelectAll_Click(object sender, EventArgs e)
        {
            tbHistory.SelectAll();
        }

        private void cmHistory_Popup(object sender, EventArgs e)
        {
            // Enable/Disable copy based on the selection length
            if (tbHistory.SelectionLength == 0)
            {
                miHistoryCopy.Enabled = false;
            }
            else
            {
                miHistoryCopy.Enabled = true;
            }
        }

        /// <summary>
        /// charPosition counts the characters typed on the current line since the last Enter.
        /// Backspace is not counted here; while waiting for input, KeyDown decrements the count
        /// instead. Enter first adds the new line (Mono's RichTextBox adds it only after this
        /// handler, the Windows one before it), so the entered line is Lines[Length - 2].
        /// </summary>
        private void tbScript_KeyPress(object sender, KeyPressEventArgs e)
        {
            // A read-only box gets no newline: while a command runs, Enter only ends an input
            // line. Handled stops the control from adding its own newline.
            if (e.KeyChar == (char)13) //new line
            {
                if (!tbScript.ReadOnly) tbScript.AppendText("\n");
                e.Handled = true;
                // Nothing was typed. If a script is waiting, it receives an empty string and the
                // box is locked again; otherwise a fresh prompt is shown.
                if (charPosition == 0)
                {

                    if (waitingForUserInput.Equals("true"))
                    {
                        userInput = "";
                        tbScript.ReadOnly = true;
                        this.waitingForUserInput = "false";
                    }
                    else
                    {
                        tbScript.AppendText(">");
                    }
                }
                else if (charPosition > 0 && tbScript.Lines[tbScript.Lines.Length - 2].Length > 0)
                {
                    //user input to target application
                    if (waitingForUserInput.Equals("true"))
                    {
                        // Takes only the last charPosition characters of the entered line, so text
                        // the script printed before its request is left out. Example: the line
                        // "Value? 42" with charPosition 2 gives Substring(7), which is "42".
                        userInput = tbScript.Lines[tbScript.Lines.Length - 2].Substring(tbScript.Lines[tbScript.Lines.Length - 2].Length - this.charPosition);

                        lock (waitingForUserInput)
                        {
                            // userInput is assigned before the flag turns "false", so the worker's
                            // wait loop finds the answer when it ends.
                            tbScript.ReadOnly = true;
                            waitingForUserInput = "false";
                        }
                    }
                    else
                    {
                        //new line entered
                        ExecuteCommandString();
                    }
                }
                else
                {
                    tbScript.AppendText(">");
                }

                charPosition = 0;
            }
            else if (e.KeyChar != (char)8) //backspace
            {
                // Each key that produces a character counts as one, except backspace, which
                // KeyDown handles.
                charPosition++;
            }
        }

        /// <summary>
        /// Keeps editing on the last line, after its "&gt;" prompt. textlength, numlines and
        /// lastlinelength are taken before the key has any effect.
        /// </summary>
        private void tbScript_KeyDown(object sender, KeyEventArgs e)
        {
            int textlength = tbScript.Text.Length;
            int numlines = tbScript.Lines.Length;
            int lastlinelength = tbScript.Lines[numlines - 1].Length;

            if (e.KeyCode == Keys.Enter)
            {
                // Moves the caret to the end so the newline from KeyPress goes after the whole
                // line instead of splitting it.
                tbScript.Select(textlength, 0);
            }

            else if (e.KeyCode == Keys.ControlKey)
            {
                // do nothing
            }

            else if (e.KeyCode == Keys.Delete)
            {
                // Delete is always suppressed.
                e.Handled = true;
            }

            else if (e.KeyCode == Keys.Back)
            {
                if (waitingForUserInput.Equals("true"))
                {
                    // While a script waits for input, backspace may only remove characters the
                    // user typed, so the script's prompt text cannot be erased.
                    if (charPosition > 0)
                    {
                        charPosition--;
                    }
                    else
                    {
                        e.Handled = true;
                    }
                }
                else
                {
                    // Otherwise backspace is blocked when the text is only ">" or when the caret
                    // sits right after a "\n>" prompt, so the prompt cannot be deleted.
                    if (tbScript.Text == ">")
                    {
                        e.Handled = true;
                    }
                    else if (tbScript.Text.Substring(0, tbScript.SelectionStart).EndsWith("\n>"))
                    {
                        e.Handled = true;
                    }

                }
            }

            else if (e.KeyCode == Keys.Escape)
            {
                // Escape throws away the current entry and leaves a bare prompt.
                tbScript.Select(textlength - lastlinelength, lastlinelength);
                tbScript.SelectedText = ">";
                e.Handled = true;
            }

            else if (e.KeyCode == Keys.Up)
            {
                // Replaces everything after the prompt with the controller's previous command.
                // Example: last line ">ls" with textlength 10 selects from 8 onward. charPosition
                // is set so Enter treats the recalled text as typed.
                tbScript.Select(textlength - lastlinelength + 1, lastlinelength);
                String prev = scController.getPreviousCommand();
                tbScript.SelectedText = prev;
                charPosition = prev.Length;

                e.Handled = true;
            }

            else if (e.KeyCode == Keys.Down)
            {
                tbScript.Select(textlength - lastlinelength + 1, lastlinelength);
                String next = scController.getNextCommand();
                tbScript.SelectedText = next;
                charPosition = next.Length;

                e.Handled = true;
            }

            else if (e.KeyCode == Keys.Home)
            {
                // Home goes to just after the prompt instead of the start of the line.
                tbScript.Select(textlength - lastlinelength + 1, 0);
                e.Handled = true;

            }

            else if (e.KeyCode == Keys.F8)
            {
                // If the caret is before the current entry, or nothing is selected, the caret
                // moves to the end. The prefix is then the text between ">" and the selection
                // start. Example: ">ru" with the caret at the end gives "ru".
                if (tbScript.SelectionStart < textlength - lastlinelength + 1 || tbScript.SelectedText.Length == 0)
                {
                    tbScript.Select(textlength, 0);
                }

                String cmd = tbScript.Lines[numlines - 1].Substring(1);
                cmd = cmd.Substring(0, cmd.Length - (textlength - tbScript.SelectionStart));
                // The controller's result replaces the selection. The old textlength is then used
                // to select the last cmd.Length characters, which puts a selection on the inserted
                // text, and that selection sets where the prefix ends on the next F8.
                cmd = scController.findCommandString(cmd);
                tbScript.SelectedText = cmd;

                tbScript.SelectionStart = textlength - cmd.Length;
                tbScript.SelectionLength = cmd.Length;

                e.Handled = true;
            }

            else
            {
                int currentlinenum;

                // Find the line number where the selection starts, and set
                // if to see if it's the last line:
                //
                int start = tbScript.SelectionStart;
                // For any other key: a caret on an earlier line jumps to the end, so typing always
                // lands on the current entry.
                currentlinenum = tbScript.GetLineFromCharIndex(start);

                if (currentlinenum < numlines - 1)
                {
                    tbScript.Select(textlength, 0);
                }
                else if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Back)
                {
                    // Left or Back is blocked at the line start or right after ">". Example:
                    // textlength 10 and last line ">ab" put the line start at 7, so a caret at 8
                    // gives 1 and the key is blocked.
                    if ((start - (textlength - lastlinelength)) <= 1)
                    {
                        e.Handled = true;
                    }
                }
                else if (start - (textlength - lastlinelength) == 0)
                {
                    // A caret before the ">" is moved to the end before the key acts.
                    tbScript.Select(textlength, 0);
                }
            }
        }

        private void miConsoleClear_Click(object sender, EventArgs e)
        {
            tbScript.Clear();
            // Leaves a fresh prompt after clearing, so the console can take input again.
            tbScript.AppendText(">");
        }

        private void miConsoleSave_Click(object sender, EventArgs e)
        {
            // Reuses the last console save path through a typed ">save" command; without one, the
            // Save As dialog opens.
            if (saveConsoleFile.Length > 0)
            {
                int lastlinelength = tbScript.Lines[tbScript.Lines.Length - 1].Length;
                tbScript.Select(tbScript.TextLength - lastlinelength, lastlinelength);
                tbScript.SelectedText = ">save " + saveConsoleFile + Environment.NewLine;

                ExecuteCommandString();
            }
            else
            {
                miConsoleSaveAs_Click(null, null);
            }
        }

        private void miConsoleSaveAs_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfdRoll = new SaveFileDialog();
            sfdRoll.Filter = "Script files|*" + PerlFileExt + "|All Files|*.*";
            sfdRoll.InitialDirectory = ".";
            sfdRoll.DefaultExt = PerlFileExt;
            // The form's title is offered as the file name.
            sfdRoll.FileName = this.Text;
            if (sfdRoll.ShowDialog() == DialogResult.OK)
            {
                int lastlinelength = tbScript.Lines[tbScript.Lines.Length - 1].Length;
                tbScript.Select(tbScript.TextLength - lastlinelength, lastlinelength);
                tbScript.SelectedText = ">save " + sfdRoll.FileName + Environment.NewLine;

                ExecuteCommandString();
            }
        }

        private void miHistoryClear_Click(object sender, EventArgs e)
        {
            // Clears the history directly, with no console command.
            tbHistory.Clear();
        }

        private void miHistorySave_Click(object sender, EventArgs e)
        {
            // Like console Save, but for the History box through ">savehistory".
            if (saveHistoryFile.Length > 0)
            {
                int lastlinelength = tbScript.Lines[tbScript.Lines.Length - 1].Length;
                tbScript.Select(tbScript.TextLength - lastlinelength, lastlinelength);
                tbScript.SelectedText = ">savehistory " + saveHistoryFile + Environment.NewLine;

                ExecuteCommandString();
            }
            else
            {
                miHistorySaveAs_Click(null, null);
            }
        }

        private void miHistorySaveAs_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfdRoll = new SaveFileDialog();
            sfdRoll.Filter = "Script files|*" + PerlFileExt + "|All Files|*.*";
            sfdRoll.InitialDirectory = ".";
            sfdRoll.DefaultExt = PerlFileExt;
            sfdRoll.FileName = this.Text;
            if (sfdRoll.ShowDialog() == DialogResult.OK)
            {
                int lastlinelength = tbScript.Lines[tbScript.Lines.Length - 1].Length;
                tbScript.Select(tbScript.TextLength - lastlinelength, lastlinelength);
                tbScript.SelectedText = ">savehistory " + sfdRoll.FileName + Environment.NewLine;

                ExecuteCommandString();
            }
        }

        /// <summary>
        /// Turns recording on and keeps each Start/Stop menu pair in opposite enabled states;
        /// StopRecording below does the reverse.
        /// </summary>
        public void StartRecording(Object sender, EventArgs e)
        {
            recordingConsole = true;
            miConsoleRecStart.Enabled = false;
            miConsoleRecStop.Enabled = true;
            miHistoryRecStart.Enabled = false;
            miHistoryRecStop.Enabled = true;
        }

        public void StopRecording(Object sender, EventArgs e)
        {
            recordingConsole = false;
            miConsoleRecStart.Enabled = true;
            miConsoleRecStop.Enabled = false;
            miHistoryRecStart.Enabled = true;
            miHistoryRecStop.Enabled = false;
        }

        private void tcScript_KeyDown(object sender, KeyEventArgs e)
        {
            // Avoid having the setfocus cause the tab key to move to the 
            // next tab
            if ((e.KeyCode != Keys.Left) &&
                (e.KeyCode != Keys.Right) &&
                (e.KeyCode != Keys.Tab) &&
                tcScript.TabIndex == 0)
            {
                this.ActiveControl = this.tbScript;
            }
        }
        #region PerlLib
        //
        // Check that a script file can be read and remember it as the loaded file.
        //
        // Args:
        //      fileName: File to be loaded.
        //
        // Returns:
        //      Returns true if the load was successful, otherwise false.

        private bool LoadScriptFile(string fileName)
        {
            bool loadSuccessful = false;

            try
            {
                // Opens the file only to check that it can be read; the content is not read here.
                FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                if (fs.CanRead)
                {
                    loadSuccessful = true;
                }
                fs.Close();
            }

            catch (Exception)
            {
                loadSuccessful = false;
            }

            if (loadSuccessful)
            {
                // Remembering the path makes plain "list" and "run" use it and enables their menu
                // items. The message has no newline; ExecuteCommandString adds one before the next
                // prompt.
                loadedScriptFile = fileName;
                miScriptList.Enabled = true;
                miScriptRun.Enabled = true;
                tbScript.AppendText("Loaded " + loadedScriptFile);
            }
            else
            {
                tbScript.AppendText("Error: Could not load " + fileName);
            }

            return loadSuccessful;
        }

        //
        // Read a script file and write its text to the text window.
        //
        // Args:
        //      fileName: Name of the file to be read and written.
        //      tb: Target of the output.
        //
        // Returns:
        //      True if the file was successfully loaded, false otherwise.

        private bool ListScriptFile(string fileName, RichTextBox tb)
        {
            bool loadSuccessful = false;
            string buffer = "";

            try
            {
                FileStream fsInput = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                StreamReader sr = new System.IO.StreamReader(fsInput);
                // Reads the whole file as text and appends it to tb on a new line. A failure
                // message always goes to the console, even when tb is the History box.
                buffer = sr.ReadToEnd();
                sr.Close();
                fsInput.Close();
                loadSuccessful = true;
            }

            catch (Exception)
            {
                loadSuccessful = false;
            }

            if (loadSuccessful)
            {
                tb.AppendText(Environment.NewLine + buffer);
            }
            else
            {
                tbScript.AppendText("Error: Unable to open " + fileName);
            }

            return loadSuccessful;
        }

        public void RunScriptFile(string fileName)
        {
            // Locks the console until ScriptOutput receives the final message.
            tbScript.ReadOnly = true;

            Directory.SetCurrentDirectory(Application.StartupPath);

            scriptState = ScriptExecutionState.Starting;
            // Delegate BeginInvoke runs the controller's method asynchronously. The two callbacks
            // carry output and input requests back to this form.
            scController.executeScriptFile.BeginInvoke(fileName, new ScriptOutputDelegate(ScriptOutput), new ScriptInputDelegate(ScriptInput), null, null);
        }

        private void ExecuteCommandString()
        {
            bool appendArrow = true;
            bool doCommandString = true;
            // The line before last is read because the Enter newline is already in the box;
            // Substring(1) drops the ">". The raw text goes into the controller's history before
            // it is trimmed.
            string command = tbScript.Lines[tbScript.Lines.Length - 2].Substring(1);

            scController.addCommandString(command);
            command = command.Trim();

            // Matching ignores case and one trailing ';', so "LOAD x;" works. File arguments keep
            // their case (arg_cmd): file names here are case-sensitive.
            string lc_cmd = command.ToLower();
            if (lc_cmd.EndsWith(";"))
            {
                lc_cmd = lc_cmd.Remove(lc_cmd.Length - 1, 1);
            }
            // arg_cmd is the trimmed command cut to the length of lc_cmd, so it loses the trailing
            // ';' but keeps its case. Example: "LOAD C:\Foo.pl;" gives lc_cmd "load c:\foo.pl",
            // arg_cmd "LOAD C:\Foo.pl", and Substring(5) gives "C:\Foo.pl".
            string arg_cmd = command.Substring(0, lc_cmd.Length);

            // A bare "load" matches none of the cases below and is sent to the target as "load;".
            if (lc_cmd.StartsWith("load "))
            {
                LoadScriptFile(arg_cmd.Substring(5));
            }
            else
            {
                if (lc_cmd.Equals("list"))
                {
                    if (loadedScriptFile.Length > 0)
                    {
                        ListScriptFile(this.loadedScriptFile, tbScript);
                    }
                    else
                    {
                        tbScript.AppendText("Error: No File Loaded");
                    }
                }
                else if (lc_cmd.StartsWith("list "))
                {
                    this.ListScriptFile(arg_cmd.Substring(5), tbScript);
                }
                else if (lc_cmd.Equals("run"))
                {
                    if (loadedScriptFile.Length > 0)
                    {
                        RunScriptFile(loadedScriptFile);
                    }
                    else
                    {
                        tbScript.AppendText("Error: No File Loaded");
                    }
                }
                else if (lc_cmd.StartsWith("run "))
                {
                    // "run file" first checks that the file exists, while a bare "run" uses the
                    // loaded file as it is.
                    if (File.Exists(arg_cmd.Substring(4)))
                    {
                        RunScriptFile(arg_cmd.Substring(4));
                    }
                    else
                    {
                        tbScript.AppendText("Error: File does not exist.");
                    }
                }
                else if (lc_cmd.Equals("save"))
                {
                    if (saveConsoleFile.Length > 0)
                    {
                        SaveText(saveConsoleFile, tbScript);
                    }
                    else
                    {
                        tbScript.AppendText("Error: No Save File Specified");
                    }
                }
                else if (lc_cmd.StartsWith("save "))
                {
                    SaveText(arg_cmd.Substring(5), tbScript);
                }
                else if (lc_cmd.Equals("savehistory"))
                {
                    if (saveHistoryFile.Length > 0)
                    {
                        SaveText(saveHistoryFile, tbHistory);
                    }
                    else
                    {
                        tbScript.AppendText("Error: No Save File Specified");
                    }
                }
                else if (lc_cmd.StartsWith("savehistory "))
                {
                    // 12 is the length of "savehistory ".
                    SaveText(arg_cmd.Substring(12), tbHistory);
                }
                else if (lc_cmd.Equals("clear"))
                {
                    tbScript.Clear();
                    // The box is empty, so no newline is needed before the prompt.
                    appendArrow = false;
                }
                else if (lc_cmd.Equals("clearhistory"))
                {
                    tbHistory.Clear();
                }
                else if (lc_cmd.Equals("startrec"))
                {
                    StartRecording(null, null);
                    tbScript.AppendText("Recording Mode is on");
                }
                else if (lc_cmd.Equals("stoprec"))
                {
                    StopRecording(null, null);
                    tbScript.AppendText("Recording Mode is Off");
                }
                else if (!lc_cmd.Equals("exit") && !lc_cmd.StartsWith("exit "))
                {
                    if (!command.EndsWith(";"))
                    {
                        // Commands sent to the target always end in ';'.
                        command += ";";
                    }

                    tbScript.ReadOnly = true;
                    scriptState = ScriptExecutionState.Starting;
                    scController.executeCommand.BeginInvoke(command, new ScriptOutputDelegate(ScriptOutput), new ScriptInputDelegate(ScriptInput), null, null);

                    // ScriptOutput shows the prompt once the target reports done, so none is added
                    // now.
                    doCommandString = false;
                }
            }
            
            if (appendArrow)
            {
                // A status message was appended to the last line; the newline gives the prompt a
                // line of its own.
                if (tbScript.Lines[tbScript.Lines.Length - 1].Length > 0)
                {
                    tbScript.AppendText(Environment.NewLine);

                }
            }
            if (doCommandString)
            {
                tbScript.AppendText(">");
            }
        }
        #endregion

        #region Edit Menu Methods
        // Copy from selected areas in script and history (if allowed).  Paste into script window if allowed.

        public void PasteScriptText()
        {
            // Handle paste command
            // only paste into first tab
            if (tcScript.TabIndex == 0)
            {
                if (!tbScript.ReadOnly)
                {
                    IDataObject iData = Clipboard.GetDataObject();
                    string text = (string)(iData.GetData(DataFormats.Text));
                    if (text != null)
                    {
                        // Only the first line of the clipboard text is pasted, so a paste cannot
                        // add a line break to the console.
                        int newlineindex = text.IndexOf(Environment.NewLine);
                        if (newlineindex >= 0)
                        {
                            text = text.Substring(0, text.IndexOf(Environment.NewLine));
                        }
                        int currentlinenum;

                        int start = tbScript.SelectionStart;
                        // Find the line number where the selection starts, and set
                        // if to see if it's the last line:
                        //
                        currentlinenum = tbScript.GetLineFromCharIndex(start);

                        // Make sure that paste text will be added at the end of the script
                        if ((currentlinenum < tbScript.GetLineFromCharIndex(tbScript.Text.Length - 1)) ||
                             ((start - (tbScript.TextLength - tbScript.Lines[tbScript.Lines.Length-1].Length)) == 0))
                        {
                            start = tbScript.Text.Length;
                        }

                        tbScript.SelectionStart = start;
                        tbScript.SelectedText = text;
                        // Makes Enter treat the pasted text as a typed entry.
                        charPosition = text.Length;
                    } 
                }
            }
        }

        public bool CanPaste
        {
            get
            {
                // Paste is offered only while the console box has focus; the setter ignores its
                // value.
                return this.ActiveControl == tbScript;
            }
            set
            {
            }
        }

        public void CopyScriptText()
        {
            if (tbScript.SelectionLength > 0)
            {
                tbScript.Copy();
            }
        }

        //
        // Save the specified RichTextBox to a file.
        //
        // Args:
        //      fn: Filename of output file.
        //      tb: RichTextBox to be saved.
        //
        // Returns:
        //      True if the text was saved correctly, otherwise false.
        //
        private bool SaveText(string fileName, RichTextBox tb)
        {
            bool successfulSave = false;

            try
            {
                // FileMode.Create overwrites an existing file. A selection, if any, is saved;
                // otherwise the whole box is saved.
                FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                StreamWriter sw = new System.IO.StreamWriter(fs);
                if (tb.SelectedText == "")
                    sw.Write(tb.Text);
                else
                    sw.Write(tb.SelectedText);
                sw.Close();
                fs.Close();
                successfulSave = true;

                // The path is remembered per box, so a later plain Save or savehistory reuses it.
                if(tb == tbScript)
                {
                    saveConsoleFile = fileName;
                }
                else if (tb == tbHistory)
                {
                    saveHistoryFile = fileName;
                }
            }

            catch (Exception)
            {
                successfulSave = false;
            }

            if (successfulSave)
            {
                // Status messages always go to the console, whichever box was saved.
                tbScript.AppendText("Saved to " + fileName);
            }
            else
            {
                tbScript.AppendText("Error: Could not save to " + fileName);
            }

            return successfulSave;
        }
        #endregion

        #region Save

        public bool SaveEnabled()
        {
            // The host's plain Save is disabled and Save As is enabled; the methods below route
            // either action to the handler of the selected tab.
            return false;
        }

        public bool SaveAsEnabled()
        {
            return true;
        }

        public void SaveFormAs()
        {
            if (tcScript.SelectedIndex == 0)
            {
                miConsoleSaveAs_Click(null, null);
            }
            else if (tcScript.SelectedIndex == 1)
            {
                miHistorySaveAs_Click(null, null);
            }
        }

        public void SaveForm()
        {
            if (tcScript.SelectedIndex == 0)
            {
                miConsoleSave_Click(null, null);
            }
            else if (tcScript.SelectedIndex == 1)
            {
                miHistorySave_Click(null, null);
            }
        }
        #endregion

        //
        // Printing functions
        public PrintDocument GetPrintDocument()
        {
            // Prints the box on the selected tab: index 0 is the console, any other index is the
            // history.
            return GetPrintDocument(tcScript.SelectedIndex == 0 ? tbScript : tbHistory);
        }

        // The lines of the console or history, a grid row each, printed as the features print their grids:
        // no headers, one column as wide as the page, a long line going on onto the next printed lines.
        private PrintDocument GetPrintDocument(RichTextBox tb)
        {
            Syncfusion.Windows.Forms.Grid.GridControl grid = new Syncfusion.Windows.Forms.Grid.GridControl();
            grid.ColCount = 1;
            grid.RowCount = tb.Lines.Length;
            grid.Properties.RowHeaders = false;
            grid.Properties.ColHeaders = false;
            grid.TableStyle.WrapText = true;
            for (int i = 0; i < tb.Lines.Length; i++)
            {
                grid[i + 1, 1].Text = tb.Lines[i];
            }
            // tb.Parent is the tab page, so the title reads, for example, "Script Console -
            // History".
            HDTPrintDocument doc = new HDTPrintDocument(grid, true, this.Text + " - " + tb.Parent.Text);
            // The page less its margins, less the 5 printing adds to each of the two columns.
            PageSettings page = doc.DefaultPageSettings;
            // Width 0 hides column 0 so only the text column prints.
            grid.ColWidths[0] = 0;
            grid.ColWidths[1] = page.Bounds.Width - page.Margins.Left - page.Margins.Right - 10;
            grid.RowHeights.ResizeToFit(Syncfusion.Windows.Forms.Grid.GridRangeInfo.Cells(1, 1, grid.RowCount, 1));
            return doc;
        }

        private void miConsolePrint_Click(object sender, EventArgs e)
        {
            FormUtilities.Print(GetPrintDocument(tbScript));
        }

        private void miHistoryPrint_Click(object sender, EventArgs e)
        {
            FormUtilities.Print(GetPrintDocument(tbHistory));
        }

        private void miScriptStop_Click(object sender, EventArgs e)
        {
            // Acts only after a worker thread has been recorded and the state is Working, and only
            // after the user confirms.
            if (scriptThread != null && scriptState == ScriptExecutionState.Working)
            {
                if (MessageBox.Show("Target is running command/script. Stopping the target before waiting for it to finish could leave the application in an undesirable state. If you must Stop it, then be sure to restart the application.", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                {
                    scriptThread.Abort();
                    // Canceled makes ScriptOutput drop any late output, reset the state and show a
                    // prompt.
                    scriptState = ScriptExecutionState.Canceled;
                    scriptThread = null;
                    
                    tbScript.ReadOnly = false;
                    tbScript.AppendText("\n>");
                }
            }
        }

        public void ScriptOutput(object sender, ScriptOutputArgs e)
        {
            // On the worker thread, the method posts itself to the UI thread with sender set to
            // the worker thread; the Starting-to-Working step records that thread.
            if (tbScript.InvokeRequired)
            {
                try
                {
                    /* Set up callback for next batch of results */
                    ScriptOutputDelegate outputCallback = new ScriptOutputDelegate(ScriptOutput);
                    System.Threading.Thread.Sleep(0);
                    sender = System.Threading.Thread.CurrentThread;
                    this.BeginInvoke(outputCallback, new object[] { sender, e });
                }
                catch(System.InvalidOperationException)
                {
                    // do not allow output if user has exited script console while command is running in the background
                    return;
                }
            }
            else
            {
                if (e is ScriptRegisterArgs)
                {
                    ScriptRegisterArgs scriptReg = (e as ScriptRegisterArgs);
                    if (scriptReg != null)
                    {
                        if (scriptReg.isRead)
                        {
                            // Finds the register by node, core, name and class on the current
                            // platform. ScriptEngine.Running is cleared on every path, including
                            // when no register is found.
                            LANLETRA.HDT.Functions.PCB.Core core = LANLETRA.HDT.Functions.PCB.Platform.Current[scriptReg.node, scriptReg.core];
                            LANLETRA.HDT.Functions.Registers.Register destReg = core.RegisterArray.RegisterByName_Class(scriptReg.regName, (LANLETRA.HDT.Functions.REG_CLASS)scriptReg.regType);

                            if (destReg == null)
                            {
                                ScriptEngine.Running = false;
                                return;
                            }

                            destReg.ReadTarget();

                            // Splits the 64-bit value into two 32-bit halves. Example:
                            // 0x0000000100000002 gives valLo 2 and valHi 1.
                            scriptReg.valLo = (int)(destReg.Value & 0xFFFFFFFF);
                            scriptReg.valHi = (int)(destReg.Value >> 32);

                            ScriptEngine.Running = false;
                        }
                        else
                        {
                            LANLETRA.HDT.Functions.PCB.Core core = LANLETRA.HDT.Functions.PCB.Platform.Current[scriptReg.node, scriptReg.core];
                            LANLETRA.HDT.Functions.Registers.Register destReg = core.RegisterArray.RegisterByName_Class(scriptReg.regName, (LANLETRA.HDT.Functions.REG_CLASS)scriptReg.regType);

                            if (destReg == null)
                            {
                                ScriptEngine.Running = false;
                                return;
                            }

                            // Rebuilds the 64-bit value from its halves. The uint cast keeps a
                            // negative valLo from setting the high bits. Example: valHi 1 and
                            // valLo -1 give 0x00000001FFFFFFFF.
                            destReg.Value = (ulong)scriptReg.valHi;
                            destReg.Value = destReg.Value << 32;
                            destReg.Value = destReg.Value | (uint)scriptReg.valLo;

                            destReg.WriteReadTarget();

                            ScriptEngine.Running = false;
                        }
                    }
                }

                // The final message, an error or a cancel ends the run. Output of a canceled run
                // is dropped; otherwise it is shown, and a successful run is also copied to the
                // History tab while recording.
                if (e.done || e.error || scriptState == ScriptExecutionState.Canceled)
                {
                    if (scriptState != ScriptExecutionState.Canceled)
                    {
                        if (!e.error)
                        {
                            tbScript.AppendText(e.output);
                            if (recordingConsole)
                            {
                                if (e.scriptFile.Length > 0)
                                {
                                    tbHistory.AppendText(Environment.NewLine);
                                    ListScriptFile(e.scriptFile, tbHistory);
                                }
                                else if (e.command.Length > 0)
                                {
                                    tbHistory.AppendText(e.command);
                                }
                            }
                        }
                        else
                        {
                            tbScript.AppendText(e.output);
                        }


                    }
                    e.done = true;
                    // In every ending case the state goes back to Idle, the thread is forgotten,
                    // the console is unlocked and a new prompt is shown.
                    scriptState = ScriptExecutionState.Idle;
                    scriptThread = null;
                    tbScript.ReadOnly = false;

                    tbScript.AppendText("\n>");
                }
                else
                {
                    // The first non-final message only records the worker thread and moves to
                    // Working; its output is not shown.
                    if (scriptState == ScriptExecutionState.Starting)
                    {
                        scriptThread = sender as Thread;
                        scriptState = ScriptExecutionState.Working;
                    }
                    else if (scriptState == ScriptExecutionState.Working)
                    {
                        if (e != null && e.output != null && tbScript != null)
                        {
                            tbScript.AppendText(e.output);
                        }
                        else
                        {
                            tbScript.AppendText("Error: script returned no output.");
                        }
                    }
                    else
                    {
                        Console.WriteLine("ERROR: SHOULD NEVER HAPPEN");
                    }
                }
            }

        }

        public void ScriptInput(object sender, ScriptInputArgs e)
        {
            if (tbScript.InvokeRequired)
            {
                // Starts a fresh input count so only what the user types next is taken as the
                // answer.
                charPosition = 0;

                ScriptInputDelegate outputCallback = new ScriptInputDelegate(ScriptInput);
                System.Threading.Thread.Sleep(0);
                sender = System.Threading.Thread.CurrentThread;

                lock (waitingForUserInput)
                {
                    this.waitingForUserInput = "true";
                }

                // The posted call runs on the UI thread and unlocks the console. The worker then
                // checks the flag once a second until Enter clears it, so the answer reaches
                // e.input up to a second after the user presses Enter.
                this.BeginInvoke(outputCallback, new object[] { sender, e });

                while (this.waitingForUserInput.Equals("true"))
                {
                    System.Threading.Thread.Sleep(1000);
                }

                e.input = userInput;
            }
            else
            {
                // On the UI thread, it only makes the console editable for the user's answer.
                tbScript.ReadOnly = false;
            }
        }

        public bool CanCopy
        {
            get
            {
                // Copy is offered only while the console has a selection; the setter ignores its
                // value.
                return tbScript.SelectionLength > 0;
            }
            set
            {
            }
        }
        public void LoadFormData()
        {
        }
        FormDataObject IHDTForm.FormData
        {
            get 
            { 
                // Each read builds a new FrmScriptData from the current form; the setter ignores
                // its value.
                FrmScriptData data = new FrmScriptData(this);
                return data;
            }
            set
            {
            }
        }
    }
}
