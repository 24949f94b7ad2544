/*
 * Shows one way of the cache array held by CacheArrayController. InitView picks the columns from
 * the controller's fields and fills the way list; FillGrid binds every entry and field pair to a
 * CAGridObject cell. Read, also triggered by choosing another way, reads the selected node, core
 * and way and rebuilds the grid. The six write buttons each call the matching controller write,
 * then WriteDone rebuilds the grid. FormData carries the controller data, and data the controller
 * flags as reader mode locks the grid, the buttons and the way choice.
 */
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.HDTLib;
using Syncfusion.Windows.Forms.Grid;
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace LANLETRA.HDT.Features.CacheArrayFeature
{
   /// <summary>
   /// Shows one way of a cache or TLB array as a grid, one row per index and bank, and writes
   /// edited entries back. With subFields every field of the array has its own column; without,
   /// only WAY, Index, Bank and Data do, or every field when the array has no Data field.
   /// </summary>
   public class FrmCacheArray : Form, IHDTForm, IHDTFeatureController
   {
      private Panel paTop;
      private Label laName;
      private Label laWay;
      private ComboBox cbWay;
      private HDTGridControl gcCacheArray;
      private HDTFeatureController fcCacheArray;

      /// <summary>
      /// Required designer variable.
      /// </summary>
      private Container components = null;

      string m_featureName;
      CacheArrayController m_controller;
      /// <summary>
      /// true shows every field of the array; see InitView for the rule when it is false.
      /// </summary>
      bool m_subFields;
      /// <summary>
      /// The CacheDisplayFields shown, one per column from column 1.
      /// </summary>
      ArrayList m_fields;

      public FrmCacheArray(string featureName, CacheArrayController c, bool subFields)
      {
         // The controls must exist before the code below configures them. Until a read, InitView
         // shows the controller's current data, which is empty for a new controller, and way 0.
         // That requires MaxWay of at least 1, or setting SelectedIndex throws.
         InitializeComponent();
         m_featureName = featureName;
         m_controller = c;
         m_subFields = subFields;

         fcCacheArray.WriteChangeEnabled = false;
         fcCacheArray.InitializeNodeCore(LANLETRA.HDT.Functions.PCB.Platform.Current.CoresPerNode);
         fcCacheArray.SetNodeCore(PropertyPage.GetNode(m_featureName, "Open with Node"), PropertyPage.GetCore(m_featureName, "Open with Core"));

         // Hides the row header column, so fields start at column 1.
         gcCacheArray.Cols.Hidden[0] = true;
         InitView();
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
         if( disposing )
         {
            if(components != null)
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
         this.paTop = new System.Windows.Forms.Panel();
         this.laName = new System.Windows.Forms.Label();
         this.laWay = new System.Windows.Forms.Label();
         this.cbWay = new System.Windows.Forms.ComboBox();
         this.gcCacheArray = new LANLETRA.HDT.HDTLib.HDTGridControl();
         this.fcCacheArray = new LANLETRA.HDT.HDTLib.HDTFeatureController();
         this.paTop.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.gcCacheArray)).BeginInit();
         this.SuspendLayout();
         // 
         // paTop
         // 
         this.paTop.Controls.Add( this.cbWay );
         this.paTop.Controls.Add( this.laWay );
         this.paTop.Controls.Add( this.laName );
         this.paTop.Dock = System.Windows.Forms.DockStyle.Top;
         this.paTop.Location = new System.Drawing.Point( 0, 0 );
         this.paTop.Name = "paTop";
         this.paTop.Size = new System.Drawing.Size( 568, 24 );
         this.paTop.TabIndex = 0;
         // 
         // laName
         // 
         this.laName.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
         this.laName.Location = new System.Drawing.Point( 8, 4 );
         this.laName.Name = "laName";
         this.laName.Size = new System.Drawing.Size( 256, 16 );
         this.laName.TabIndex = 0;
         // 
         // laWay
         // 
         this.laWay.Location = new System.Drawing.Point( 272, 4 );
         this.laWay.Name = "laWay";
         this.laWay.Size = new System.Drawing.Size( 32, 16 );
         this.laWay.TabIndex = 1;
         this.laWay.Text = "Way";
         // 
         // cbWay
         // 
         this.cbWay.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.cbWay.Location = new System.Drawing.Point( 304, 1 );
         this.cbWay.Name = "cbWay";
         this.cbWay.Size = new System.Drawing.Size( 56, 21 );
         this.cbWay.TabIndex = 2;
         // 
         // gcCacheArray
         // 
         this.gcCacheArray.ColCount = 1;
         this.gcCacheArray.Dock = System.Windows.Forms.DockStyle.Fill;
         this.gcCacheArray.Location = new System.Drawing.Point( 0, 24 );
         this.gcCacheArray.Name = "gcCacheArray";
         this.gcCacheArray.RowCount = 0;
         this.gcCacheArray.Size = new System.Drawing.Size( 568, 269 );
         this.gcCacheArray.TabIndex = 1;
         // 
         // fcCacheArray
         // 
         this.fcCacheArray.ButtonsEnabled = true;
         this.fcCacheArray.ButtonsVisible = true;
         this.fcCacheArray.CoresVisible = true;
         this.fcCacheArray.Dock = System.Windows.Forms.DockStyle.Bottom;
         this.fcCacheArray.Location = new System.Drawing.Point( 0, 293 );
         this.fcCacheArray.Name = "fcCacheArray";
         this.fcCacheArray.NodeCoreEnabled = true;
         this.fcCacheArray.NodesVisible = true;
         this.fcCacheArray.RefreshEnabled = true;
         this.fcCacheArray.ShowAllNodeAllCoreOption = true;
         this.fcCacheArray.Size = new System.Drawing.Size( 568, 24 );
         this.fcCacheArray.TabIndex = 2;
         this.fcCacheArray.WriteAllEnabled = true;
         this.fcCacheArray.WriteAllVisible = true;
         this.fcCacheArray.WriteChangeEnabled = true;
         this.fcCacheArray.WriteChgVisible = true;
         this.fcCacheArray.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate( this.fcCacheArray_ReadClick );
         this.fcCacheArray.WriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate( this.fcCacheArray_WriteClick );
         this.fcCacheArray.WriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate( this.fcCacheArray_WriteAllClick );
         this.fcCacheArray.AllCoresWriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate( this.fcCacheArray_AllCoresWriteClick );
         this.fcCacheArray.AllCoresWriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate( this.fcCacheArray_AllCoresWriteAllClick );
         this.fcCacheArray.AllNodesWriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate( this.fcCacheArray_AllNodesWriteClick );
         this.fcCacheArray.AllNodesWriteAllClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate( this.fcCacheArray_AllNodesWriteAllClick );
         // 
         // FrmCacheArray
         // 
         this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
         this.ClientSize = new System.Drawing.Size( 568, 317 );
         this.Controls.Add( this.gcCacheArray );
         this.Controls.Add( this.paTop );
         this.Controls.Add( this.fcCacheArray );
         this.Name = "FrmCacheArray";
         this.Text = "FrmCacheArray";
         this.paTop.ResumeLayout( false );
         ((System.ComponentModel.ISupportInitialize)(this.gcCacheArray)).EndInit();
         this.ResumeLayout( false );

      }
      #endregion

      /// <summary>
      /// WAY, Index and Bank say where an entry sits, so they are shown but not edited.
      /// </summary>
      private static bool IsKeyField(CacheDisplayField field)
      {
         // The comparison is exact and case-sensitive.
         return field.Name == "WAY" || field.Name == "Index" || field.Name == "Bank";
      }

      /// <summary>
      /// Takes the columns, name and ways from the controller, then fills the grid.
      /// </summary>
      private void InitView()
      {
         bool hasData = false;
         foreach (CacheDisplayField field in m_controller.Fields)
         {
            if (field.Name == "Data")
               hasData = true;
         }
         m_fields = new ArrayList();
         foreach (CacheDisplayField field in m_controller.Fields)
         {
            // Example: the fields WAY, Index, Bank, Tag, State and Data with subFields false give
            // WAY, Index, Bank and Data. The fields WAY, Index and Tag give all three, since there
            // is no Data field. The controller's field order is kept.
            if (m_subFields || !hasData || IsKeyField(field) || field.Name == "Data")
               m_fields.Add(field);
         }

         laName.Text = m_controller.Name;

         // Detaching first keeps Clear and the SelectedIndex assignment from starting a read; the
         // list is then set to the way of the last read or of the loaded session.
         cbWay.SelectedIndexChanged -= new EventHandler(cbWay_SelectedIndexChanged);
         cbWay.Items.Clear();
         for (int way = 0; way < m_controller.MaxWay; way++)
            cbWay.Items.Add(way.ToString());
         // Item i is way i, so cbWay.SelectedIndex doubles as the way number passed to ReadCache.
         cbWay.SelectedIndex = m_controller.Way;
         cbWay.SelectedIndexChanged += new EventHandler(cbWay_SelectedIndexChanged);

         FillGrid();
      }

      /// <summary>
      /// Rebuilds the grid from the controller's data: field names as headers, one row per entry.
      /// </summary>
      private void FillGrid()
      {
         ArrayList data = m_controller.Data;

         gcCacheArray.BeginUpdate();
         // Cell [r, c] shows field m_fields[c - 1] of entry data[r - 1]. For example, 64 entries
         // and 4 fields give 256 new CAGridObjects on each fill.
         gcCacheArray.ColCount = m_fields.Count;
         gcCacheArray.RowCount = data.Count;
         for (int col = 0; col < m_fields.Count; col++)
         {
            gcCacheArray[0, col + 1].Text = ((CacheDisplayField)m_fields[col]).Name;
         }
         for (int row = 0; row < data.Count; row++)
         {
            for (int col = 0; col < m_fields.Count; col++)
            {
               CacheDisplayField field = (CacheDisplayField)m_fields[col];
               CAGridObject caObject = new CAGridObject((CacheData)data[row], field);
               caObject.GridObject.OnDataChanged += new HDTGridObject.DataChangedDelegate(OnDataChanged);
               // Key fields are read-only; every other field can be edited.
               gcCacheArray[row + 1, col + 1].ReadOnly = IsKeyField(field);
               gcCacheArray.AddHDTGridObject(row + 1, col + 1, caObject.GridObject);
            }
         }
         gcCacheArray.EndUpdate();

         FormUtilities.ResizeAllColumns(gcCacheArray, GridResizeToFitOptions.IncludeHeaders);
      }

      private void OnDataChanged(HDTGridObject gridObject, EventArgs e)
      {
         // Any change enables Write Changes; the entry's state is not checked.
         fcCacheArray.WriteChangeEnabled = true;
      }

      private void cbWay_SelectedIndexChanged(object sender, EventArgs e)
      {
         // Hands the way change to the feature controller's read action, so the new way is read
         // the way a Read click reads it.
         fcCacheArray.ReadClickAction();
      }

      #region Feature controller event handlers

      private void fcCacheArray_ReadClick(object sender, HDTFeatureControllerArgs e)
      {
         // Reads only when VerifyRefresh returns true; otherwise the grid and the controller data
         // stay as they were.
         if (FormUtilities.VerifyRefresh(fcCacheArray))
         {
            this.Cursor = Cursors.WaitCursor;
            m_controller.ReadCache(fcCacheArray.GetSelectedNode(), fcCacheArray.GetSelectedCore(), cbWay.SelectedIndex);
            fcCacheArray.WriteChangeEnabled = false;
            FillGrid();
            this.Cursor = Cursors.Default;
         }
      }

      private void fcCacheArray_WriteClick(object sender, HDTFeatureControllerArgs e)
      {
         // The targets come from the event arguments, not from the node and core the data was read
         // on. Each entry carries its own way, index and bank. Write Changes sends only dirty
         // entries, and the Write All variants send every entry of the last read.
         m_controller.WriteChanges(e.currentNode, e.currentCore);
         WriteDone();
      }

      private void fcCacheArray_WriteAllClick(object sender, HDTFeatureControllerArgs e)
      {
         m_controller.WriteAll(e.currentNode, e.currentCore);
         WriteDone();
      }

      private void fcCacheArray_AllCoresWriteClick(object sender, HDTFeatureControllerArgs e)
      {
         m_controller.WriteChangesToAllCores(e.currentNode);
         WriteDone();
      }

      private void fcCacheArray_AllCoresWriteAllClick(object sender, HDTFeatureControllerArgs e)
      {
         m_controller.WriteAllToAllCores(e.currentNode);
         WriteDone();
      }

      private void fcCacheArray_AllNodesWriteClick(object sender, HDTFeatureControllerArgs e)
      {
         m_controller.WriteChangesToAllNodesCores();
         WriteDone();
      }

      private void fcCacheArray_AllNodesWriteAllClick(object sender, HDTFeatureControllerArgs e)
      {
         m_controller.WriteAllToAllNodesCores();
         WriteDone();
      }

      /// <summary>
      /// Redraws the grid so written fields show their new state.
      /// </summary>
      private void WriteDone()
      {
         // Rebuilding gives fresh grid objects that show the clean state the controller set after
         // the write.
         fcCacheArray.WriteChangeEnabled = false;
         FillGrid();
      }

      #endregion

      protected override bool ProcessDialogChar( char charCode )
      {
         // A matching mnemonic consumes the character; otherwise the base form processes it.
         if( ProcessMnemonic( charCode ) )
            return true;
         return base.ProcessDialogChar( charCode );
      }

      #region IHDTForm
      /// <summary>
      /// Carries the controller data; data saved on another platform is shown read-only.
      /// </summary>
      public FormDataObject FormData
      {
         get
         {
            FormDataObject formData = new FormDataObject(this.m_featureName, this.Name);
            formData.ControllerData = m_controller.ControllerData;
            return formData;
         }
         set
         {
            // Null data is ignored. The controller sets ReaderMode by comparing the saved data
            // with its own. Reader mode locks the view, and nothing in this form unlocks it;
            // otherwise the saved node and core are selected again. InitView then shows the saved
            // entries and way.
            if (value != null && value.ControllerData != null)
            {
               m_controller.ControllerData = value.ControllerData;
               if (m_controller.ReaderMode)
               {
                  gcCacheArray.SetViewState(HDTGridState.READONLY);
                  fcCacheArray.ButtonsEnabled = false;
                  cbWay.Enabled = false;
               }
               else
               {
                  fcCacheArray.SetNodeCore(m_controller.Node, m_controller.Core);
               }
               InitView();
            }
         }
      }
      #endregion

      #region IHDTFeatureController Members

      public HDTFeatureController HDTFeatureController
      {
         get
         {
            return this.fcCacheArray;
         }
      }

      #endregion
   }
}
