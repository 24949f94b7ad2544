/*
 * Lets the user pick a node and a core, with choices sized from Platform.Current.CoresPerNode, and
 * returns both as combo box indexes. Selecting a node refills the core list through populateCores.
 * Both combo boxes are hidden, so only Ok and Cancel, which set DialogResult, are shown.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.HDTMain
{
    public class FrmNodeCoreSelect : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ComboBox cbNode;
        private System.Windows.Forms.ComboBox cbCore;
        private System.Windows.Forms.Button biOk;
        private System.Windows.Forms.Button biCancel;
        /// <summary>
        /// Core count per node, indexed by node number.
        /// </summary>
        private int[] cores;
        private string nodePrefix = "Node";
        private string corePrefix = "Core";

        private System.ComponentModel.Container components = null;

        public FrmNodeCoreSelect()
        {
            InitializeComponent();
            InitializeNodeCore(Platform.Current.CoresPerNode);
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }
        
        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.cbNode = new System.Windows.Forms.ComboBox();
            this.cbCore = new System.Windows.Forms.ComboBox();
            this.biOk = new System.Windows.Forms.Button();
            this.biCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cbNode
            // 
            this.cbNode.Location = new System.Drawing.Point(20, 8);
            this.cbNode.Name = "cbNode";
            this.cbNode.Size = new System.Drawing.Size(64, 21);
            this.cbNode.TabIndex = 0;
            this.cbNode.SelectedIndexChanged += new System.EventHandler(this.cbNode_SelectedIndexChanged);
            //
            //  Make combo boxes invisible for now since we choose only cores
            //  for now and not the node.  This has to do with AM2 being one node only.
            //
            this.cbNode.Visible = false;
            // 
            // cbCore
            // 
            this.cbCore.Location = new System.Drawing.Point(108, 8);
            this.cbCore.Name = "cbCore";
            this.cbCore.Size = new System.Drawing.Size(64, 21);
            this.cbCore.TabIndex = 1;
            this.cbCore.Visible = false;
            // 
            // biOk
            // 
            this.biOk.Location = new System.Drawing.Point(16, 40);
            this.biOk.Name = "biOk";
            this.biOk.Size = new System.Drawing.Size(64, 23);
            this.biOk.TabIndex = 2;
            this.biOk.Text = "Ok";
            this.biOk.Click += new System.EventHandler(this.biOk_Click);
            // 
            // biCancel
            // 
            this.biCancel.Location = new System.Drawing.Point(108, 40);
            this.biCancel.Name = "biCancel";
            this.biCancel.Size = new System.Drawing.Size(64, 23);
            this.biCancel.TabIndex = 3;
            this.biCancel.Text = "Cancel";
            this.biCancel.Click += new System.EventHandler(this.biCancel_Click);
            // 
            // FrmNodeCoreSelect
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(208, 85);
            this.Controls.Add(this.biCancel);
            this.Controls.Add(this.biOk);
            this.Controls.Add(this.cbCore);
            this.Controls.Add(this.cbNode);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmNodeCoreSelect";
            this.ShowInTaskbar = false;
            this.Text = "Set Node Core ";
            this.ResumeLayout(false);
        }
        #endregion
        //
        //  Constructor initiaizer to populate interface.
        //
        private void InitializeNodeCore(int[] cores)
        {
            this.cbNode.Items.Clear();
            this.cbCore.Items.Clear();
            this.cores = cores ;
            int nodes = cores.Length;
            // With an empty array nothing is selected and both Selected properties return -1.
            if( nodes > 0 )
            {
                for( int i = 0 ; i < nodes ; i ++ )
                    this.cbNode.Items.Add( this.nodePrefix + ' ' + i );
                // This raises cbNode_SelectedIndexChanged, so the core list for node 0 is filled
                // here.
                this.cbNode.SelectedIndex = 0;
            }
        }

        private void populateCores(int node)
        {
            // Keeps the core choice across node changes unless it was the last entry; with four
            // items, index 3 resets to 0.
            int saveIndex = this.cbCore.SelectedIndex;
            if( saveIndex == this.cbCore.Items.Count - 1)
                saveIndex = 0 ;
            this.cbCore.Items.Clear();
            if( node < cores.Length)
            {
                for( int i=0 ; i < cores[node] ; i++ )
                    this.cbCore.Items.Add(this.corePrefix + ' ' + i);
                // The kept index must also be below the new node's last core: with 4 cores, 0 to 2
                // survive.
                if( saveIndex >= (cores[node]-1) || saveIndex < 0 ) saveIndex = 0 ;
            }
            this.cbCore.SelectedIndex = saveIndex;

        }
        //
        //    Property to return selected node.
        //
        public int SelectedNode
        {
            get
            {
                // Index equals node number, as items are added in node order.
                return this.cbNode.SelectedIndex;
            }
        }
        //
        //    Property to return selected core.
        //
        public int SelectedCore
        {
            get
            {
                return this.cbCore.SelectedIndex;
            }
        }
        //
        //    Click event for OK button.
        //
        private void biOk_Click(object sender, System.EventArgs e)
        {
            // For a modal dialog, setting DialogResult closes the form and ShowDialog returns this
            // value.
            this.DialogResult = 	System.Windows.Forms.DialogResult.OK;
        }
        //
        //    Click Event for Cancel Button.
        //
        private void biCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = 	System.Windows.Forms.DialogResult.Cancel;
        }

        private void cbNode_SelectedIndexChanged(object sender, EventArgs e)
        {
            populateCores(this.cbNode.SelectedIndex);
        }
    }
}
