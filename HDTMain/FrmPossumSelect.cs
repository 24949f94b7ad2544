/*
 * Scans JTAG devices by index, labels each with its target's CPU names looked up in the CPURec
 * table, and lists them in a grid where a Select button picks one. The constructor does all the
 * scanning: it closes the current JTagLib under a six-second watchdog timer, then tries indexes 0,
 * 1, 2, ... until JTagLib throws, adding one grid row per completed index. Clicking a row's button
 * sets JTagLib.DeviceIndex to that row's device and returns OK; Cancel leaves the index at the -1
 * set after scanning.
 */
using System;
using System.Drawing;
using System.Data;
using System.Data.Odbc;
using System.ComponentModel;
using System.Windows.Forms;
using System.Timers;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using Syncfusion.Windows.Forms.Grid;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.HDTMain
{
    public class FrmPossumSelect : System.Windows.Forms.Form
    {
        private Syncfusion.Windows.Forms.Grid.GridControl possumGrid;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buExit;
        private System.Timers.Timer possumTimer;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Next number shown in column 1; it starts at 0 and counts rows, so it equals the row
        /// number minus one.
        /// </summary>
        private int m_wigglerCount = 0;
        public bool PossumFound = true;
        public int possumTimeoutCounter = 0; //counter to track timeouts
        public int possumTimeoutMax = 10; //possum timeout max value

        public FrmPossumSelect()
        {
            InitializeComponent();

            //create a timer to delay prompt for wiggler.
            possumTimer = new System.Timers.Timer();
            possumTimer.Elapsed += new ElapsedEventHandler(this.possumTimer_Elapsed);

            //add grid headers -- use an empty char <space> for column 3 header
            this.possumGrid[0,1].Text = "Index";
            this.possumGrid[0,2].Text = "Target System";
            this.possumGrid[0,3].Text = " ";

            OdbcConnection oConn = null;
            string connStr = "DSN=HDT32DataStore;Uid=HDTUser;Pwd=YOUR_PASSWORD";
            oConn = new OdbcConnection(connStr);
            oConn.Open();

            string SQLStr   = "" ;
            OdbcCommand oCmd = new OdbcCommand();
            oCmd.Connection = oConn ;
            OdbcDataReader oReader;

            bool bKeepOpening = true;
            int index = -1; //start at -1 and increment before opening JTagLib
                            //this guarentees deviceIndex = 0 for first wiggler.
            possumTimer.Interval = 6000;  //set interval to 6 seconds
            possumTimer.AutoReset = false;  //must manually start again
            // The one-shot timer guards only the Close call below: if Close has not returned
            // within 6000 ms, the Elapsed handler warns and kills the process; Stop afterwards
            // disarms it.
            possumTimer.Start();

            try
            {
                JTagLib.Current.Close();
            }
            catch(System.Exception ex)
            {
                // A failing Close is only logged to the console, and scanning still proceeds.
                System.Console.WriteLine(ex.ToString());
            }
            possumTimer.Stop();
            do
            {  //open JtagLib for each wiggler present
                try
                {
                    index ++ ;  //incrementing first allows deviceIndex to start at 0
                    JTagLib.DeviceIndex = index;
                    JTagLib oJTag = JTagLib.Current;
                    //run CPUID query for differentiating between must-know wiggler at 
                    //each individual wiggler had on USB form 0 to n.
                    string CPUStr   = "";
                    string CPUChar   = "";
                    if(oJTag.ConnectToTarget()) {
                        
                        uint[] id = oJTag.GetCpuIds();
                        for (int i = 0 ; i < id.Length ; i++)
                        {
                            // X4 gives uppercase hex padded to at least four digits, e.g. 0x1A
                            // becomes 001A, which is the form matched against CPUId.
                            CPUStr = id[i].ToString("X4");
                            SQLStr = "SELECT * FROM CPURec WHERE CPUId = ?";           
                            oCmd.CommandText = SQLStr ;
                            // The one command is reused for every ID, so clearing keeps a single
                            // value bound to the one ? marker.
                            oCmd.Parameters.Clear();
                            oCmd.Parameters.AddWithValue("CPUId", CPUStr);
                            oReader = oCmd.ExecuteReader();
                            // Only the first matching row is used; an unknown ID is shown as its
                            // hex string instead.
                            if(oReader.Read())
                            {
                                CPUChar = CPUChar + oReader.GetValue(7) + " / "  ; //column(7)=Core
                            }
                            else
                            {
                                CPUChar = CPUChar + CPUStr + " / ";
                            }
                            // Closed on each pass so the command can open a new reader for the
                            // next ID.
                            oReader.Close();
                        }
                        // Drops the trailing " / " left by the last ID, so "A / B / "
                        // becomes "A / B".
                        if (CPUChar.Length >= 3)
                        {
                            CPUChar = CPUChar.Substring(0,CPUChar.Length - 3) ;
                        }
                    }
                    else {
                        CPUChar = "Not Connected to Target.";
                    }
                    // The row is added only after Close returns, so an index whose attempt throws
                    // gets no row.
                    oJTag.Close();
                    AddWigglerToGrid( CPUChar ); 
                }
                catch (JTagLibException ex)
                {
                    // Any JTagLibException, not only a missing device, ends the scan.
                    bKeepOpening = false ;  //stop opening so we can exit
                }
            }while( bKeepOpening );
            // index is the index that threw, so 0 or 1 means fewer than two indexes completed;
            // e.g. devices 0 and 1 listed and index 2 throwing leaves PossumFound true.
            if(index < 2)
            {
                PossumFound = false;
            }
            // Nothing is selected until a button click sets the index again.
            JTagLib.DeviceIndex = -1;   //restore index to uninitialized
            oConn.Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmPossumSelect));
            this.possumGrid = new Syncfusion.Windows.Forms.Grid.GridControl();
            this.label1 = new System.Windows.Forms.Label();
            this.buExit = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.possumGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // possumGrid
            // 
            this.possumGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.possumGrid.ColCount = 3;
            this.possumGrid.ColWidths = ((Syncfusion.Windows.Forms.Grid.GridModelRowColSizeIndexer)(resources.GetObject("possumGrid.ColWidths")));
            this.possumGrid.Location = new System.Drawing.Point(8, 24);
            this.possumGrid.Name = "possumGrid";
            this.possumGrid.Properties.RowHeaders = false;
            this.possumGrid.RowCount = 0;
            this.possumGrid.Size = new System.Drawing.Size(592, 88);
            this.possumGrid.TabIndex = 0;
            this.possumGrid.Text = "gridControl1";
            this.possumGrid.CellButtonClicked += new Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventHandler(this.possumGrid_CellButtonClicked);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(208, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Choose a Possum device from the list.";
            // 
            // buExit
            // 
            this.buExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buExit.Location = new System.Drawing.Point(520, 120);
            this.buExit.Name = "buExit";
            this.buExit.TabIndex = 2;
            this.buExit.Text = "Cancel";
            // 
            // FrmPossumSelect
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(610, 152);
            this.Controls.Add(this.buExit);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.possumGrid);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmPossumSelect";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Select Possum Device";
            ((System.ComponentModel.ISupportInitialize)(this.possumGrid)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        public void AddWigglerToGrid( string targetInfo )
        {
            //setup CPU id column
            possumGrid.RowCount ++ ;
            // Rows are 1-based below the header row, so the new row's number is RowCount; the
            // first device goes to row 1 with index 0.
            possumGrid[possumGrid.RowCount,1].Text = m_wigglerCount.ToString();
            m_wigglerCount ++ ;

            //setup CPUID Target System column with best solution for width
            possumGrid[possumGrid.RowCount,2].WrapText = true;          
            possumGrid[possumGrid.RowCount,2].Text = targetInfo;
            // Grows row heights to fit wrapped text in column 2, never shrinking them.
            possumGrid.RowHeights.ResizeToFit(GridRangeInfo.Col(2),GridResizeToFitOptions.NoShrinkSize);

            //setup pushbutton "Select" column
            if (targetInfo == "USB Device Error")
            {
                possumGrid[possumGrid.RowCount,3].CellType = "Header";
            }
            else
            {
                possumGrid[possumGrid.RowCount,3].CellType = "PushButton";
                possumGrid[possumGrid.RowCount,3].Description = "Select";
            }
            // Columns 1 and 2 become read-only header cells, leaving the button in column 3 as the
            // row's only control.
            possumGrid[possumGrid.RowCount,1].CellType = "Header";
            possumGrid[possumGrid.RowCount,1].HorizontalAlignment = GridHorizontalAlignment.Center;
            possumGrid[possumGrid.RowCount,1].VerticalAlignment = GridVerticalAlignment.Middle;
            possumGrid[possumGrid.RowCount,1].ReadOnly = true;

            possumGrid[possumGrid.RowCount,2].CellType = "Header";
            possumGrid[possumGrid.RowCount,2].ReadOnly = true;
        }

        private void possumGrid_CellButtonClicked(object sender, Syncfusion.Windows.Forms.Grid.GridCellButtonClickedEventArgs e)
        {
            //decrement RowIndex by 1 to get actual DeviceIndex and set it
            JTagLib.DeviceIndex = e.RowIndex - 1;

            //User clicked a button - jt valid
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        //
        //  This Method handles the Timeout event: it alerts the user
        //  and ends the process.
        //
        private void possumTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
//          for now, just alert the user.
            Application.DoEvents();
            // No SynchronizingObject is set on the System.Timers.Timer, so this runs on a
            // thread-pool thread; Kill then ends the whole process, so the constructor never
            // resumes.
            MessageBox.Show("HDT is having communication problems.\nTry to disconnect and power down wiggler and reconnect.\nReconnect All Devices and then restart HDT.","Communication Error",MessageBoxButtons.OK,MessageBoxIcon.Warning); 
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
    }
}
