using System;
using System.Windows.Forms;

using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.Features.StatusInfo
{
    /// <summary>
    /// Status Info pane of the main window: one row per node/core of the target with its CPU,
    /// DBRdy and DBReq state. The rows are refreshed whenever the DBReady state of the cores is
    /// reported (HDT on/off, single step, DBReady and polling commands) and after DBReq changes.
    /// </summary>
    public class StatusInfoControl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.DataGridView dgStatus;
        private JTagOperation.JTagOperationDelegate m_onDBReadyChanged;
        private JTagLib.JTagDelegate m_onDBReq;

        public StatusInfoControl()
        {
            InitializeComponent();

            foreach (Node node in Platform.Current.NodeList)
            {
                foreach (Core core in node.Cores)
                {
                    int row = dgStatus.Rows.Add(node.NodeIndex, core.CoreIndex, node.Name, "", "");
                    dgStatus.Rows[row].Tag = core;
                }
            }
            RefreshStatus();

            m_onDBReadyChanged = new JTagOperation.JTagOperationDelegate(OnDBReadyChanged);
            JTagOperation.OnDBReadyAssertedAll += m_onDBReadyChanged;
            m_onDBReq = new JTagLib.JTagDelegate(OnDBReq);
            JTagLib.Current.OnDBReq += m_onDBReq;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                JTagOperation.OnDBReadyAssertedAll -= m_onDBReadyChanged;
                JTagLib.Current.OnDBReq -= m_onDBReq;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Height in pixels of one status row.
        /// </summary>
        public int RowHeight
        {
            get { return dgStatus.RowTemplate.Height; }
        }

        /// <summary>
        /// Number of status rows, one per core of the target.
        /// </summary>
        public int RowCount
        {
            get { return dgStatus.Rows.Count; }
        }

        /// <summary>
        /// Shows the cached DBRdy state and the DBReq state read from the probe for every core.
        /// </summary>
        public void RefreshStatus()
        {
            foreach (DataGridViewRow row in dgStatus.Rows)
            {
                Core core = row.Tag as Core;
                row.Cells[3].Value = core.DBReadyState ? "Asserted (HDT)" : "Deasserted (Running)";
                row.Cells[4].Value = JTagOperation.GetDBReqAsserted(core.CoreMask) ? "Asserted" : "Deasserted";
            }
        }

        private void OnDBReadyChanged(DBReadyState state)
        {
            RefreshStatus();
        }

        private void OnDBReq(object sender, JTagArgs e)
        {
            RefreshStatus();
        }

        private void InitializeComponent()
        {
            this.dgStatus = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dgStatus)).BeginInit();
            this.SuspendLayout();
            // 
            // dgStatus
            // 
            this.dgStatus.AllowUserToAddRows = false;
            this.dgStatus.AllowUserToDeleteRows = false;
            this.dgStatus.AllowUserToResizeRows = false;
            this.dgStatus.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgStatus.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgStatus.ColumnCount = 5;
            this.dgStatus.Columns[0].HeaderText = "Node";
            this.dgStatus.Columns[1].HeaderText = "Core";
            this.dgStatus.Columns[2].HeaderText = "CPU";
            this.dgStatus.Columns[3].HeaderText = "DBRdy";
            this.dgStatus.Columns[4].HeaderText = "DBReq";
            this.dgStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgStatus.Name = "dgStatus";
            this.dgStatus.ReadOnly = true;
            this.dgStatus.RowHeadersVisible = false;
            this.dgStatus.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgStatus.TabIndex = 0;
            // 
            // StatusInfoControl
            // 
            this.Controls.Add(this.dgStatus);
            this.Name = "StatusInfoControl";
            this.Size = new System.Drawing.Size(600, 90);
            ((System.ComponentModel.ISupportInitialize)(this.dgStatus)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
