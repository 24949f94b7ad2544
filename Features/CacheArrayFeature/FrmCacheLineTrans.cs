/*
 * Shows and edits the line at one address in each cache array of a controller: one tab and grid
 * per array name, a row per data entry and a column per field. InitView builds the tabs and labels
 * the address box, then FillGrids rebuilds every grid from the controller's data for one node and
 * core. Reads, writes and restored form data all end in FillGrids again. Editing a cell turns on
 * writing changes, and every read or write turns it off again. The controller holds the data that
 * was read; the form keeps only the grids.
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
   /// The D, I or L2 cache line view: the line at one address in every array of the controller,
   /// one tab per array, one row per entry read, one column per field. FrmCLTAll opens it with
   /// node, core, linear and physical address; it can also be read at an address typed in.
   /// </summary>
   public class FrmCacheLineTrans : Form, IHDTForm, IHDTFeatureController, IHDTInitialize
   {
      private Panel paTop;
      private Label laAddress;
      private TextBox tbAddress;
      private TabControl tcArrays;
      private HDTFeatureController fcCacheLine;
      private Container components = null;

      string m_featureName;
      /// <summary>
      /// Owns the array names, field lists and read data; every grid is filled from it and every
      /// write goes through it.
      /// </summary>
      CacheLineTransController m_controller;
      /// <summary>
      /// One grid per array position of the controller.
      /// </summary>
      HDTGridControl[] m_grids;

      public FrmCacheLineTrans(string featureName, CacheLineTransController c)
      {
         InitializeComponent();
         m_featureName = featureName;
         m_controller = c;

         // The designer leaves writing changes on; it starts off here because no cell has been
         // edited yet, and OnDataChanged turns it back on.
         fcCacheLine.WriteChangeEnabled = false;
         // The selector must be sized to the platform's cores per node before the saved Open with
         // Node/Core defaults are selected, and both must happen before InitView, which reads the
         // selected node and core.
         fcCacheLine.InitializeNodeCore(LANLETRA.HDT.Functions.PCB.Platform.Current.CoresPerNode);
         fcCacheLine.SetNodeCore(PropertyPage.GetNode(m_featureName, "Open with Node"), PropertyPage.GetCore(m_featureName, "Open with Core"));
         InitView();
      }

      protected override void Dispose( bool disposing )
      {
         if( disposing && components != null )
         {
            components.Dispose();
         }
         base.Dispose( disposing );
      }

      #region Windows Form Designer generated code
      private void InitializeComponent()
      {
         this.paTop = new System.Windows.Forms.Panel();
         this.laAddress = new System.Windows.Forms.Label();
         this.tbAddress = new System.Windows.Forms.TextBox();
         this.tcArrays = new System.Windows.Forms.TabControl();
         this.fcCacheLine = new LANLETRA.HDT.HDTLib.HDTFeatureController();
         this.paTop.SuspendLayout();
         this.SuspendLayout();
         // 
         // paTop
         // 
         this.paTop.Controls.Add( this.tbAddress );
         this.paTop.Controls.Add( this.laAddress );
         this.paTop.Dock = System.Windows.Forms.DockStyle.Top;
         this.paTop.Name = "paTop";
         this.paTop.Size = new System.Drawing.Size( 568, 28 );
         // 
         // laAddress
         // 
         this.laAddress.Location = new System.Drawing.Point( 8, 6 );
         this.laAddress.Name = "laAddress";
         this.laAddress.Size = new System.Drawing.Size( 104, 16 );
         // 
         // tbAddress
         // 
         this.tbAddress.Location = new System.Drawing.Point( 112, 3 );
         this.tbAddress.Name = "tbAddress";
         this.tbAddress.Size = new System.Drawing.Size( 136, 20 );
         this.tbAddress.Text = "0";
         // 
         // tcArrays
         // 
         this.tcArrays.Dock = System.Windows.Forms.DockStyle.Fill;
         this.tcArrays.Name = "tcArrays";
         // 
         // fcCacheLine
         // 
         this.fcCacheLine.ButtonsEnabled = true;
         this.fcCacheLine.ButtonsVisible = true;
         this.fcCacheLine.CoresVisible = true;
         this.fcCacheLine.Dock = System.Windows.Forms.DockStyle.Bottom;
         this.fcCacheLine.Name = "fcCacheLine";
         this.fcCacheLine.NodeCoreEnabled = true;
         this.fcCacheLine.NodesVisible = true;
         this.fcCacheLine.RefreshEnabled = true;
         this.fcCacheLine.ShowAllNodeAllCoreOption = true;
         this.fcCacheLine.Size = new System.Drawing.Size( 568, 24 );
         this.fcCacheLine.WriteAllEnabled = true;
         this.fcCacheLine.WriteAllVisible = true;
         this.fcCacheLine.WriteChangeEnabled = true;
         this.fcCacheLine.WriteChgVisible = true;
         this.fcCacheLine.ReadClick += new HDTFeatureController.HDTFeatureControllerDelegate( this.fcCacheLine_ReadClick );
         this.fcCacheLine.WriteClick += new HDTFeatureController.HDTFeatureControllerDelegate( this.fcCacheLine_WriteClick );
         this.fcCacheLine.WriteAllClick += new HDTFeatureController.HDTFeatureControllerDelegate( this.fcCacheLine_WriteAllClick );
         this.fcCacheLine.AllCoresWriteClick += new HDTFeatureController.HDTFeatureControllerDelegate( this.fcCacheLine_AllCoresWriteClick );
         this.fcCacheLine.AllCoresWriteAllClick += new HDTFeatureController.HDTFeatureControllerDelegate( this.fcCacheLine_AllCoresWriteAllClick );
         this.fcCacheLine.AllNodesWriteClick += new HDTFeatureController.HDTFeatureControllerDelegate( this.fcCacheLine_AllNodesWriteClick );
         this.fcCacheLine.AllNodesWriteAllClick += new HDTFeatureController.HDTFeatureControllerDelegate( this.fcCacheLine_AllNodesWriteAllClick );
         // 
         // FrmCacheLineTrans
         // 
         this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
         this.ClientSize = new System.Drawing.Size( 568, 317 );
         this.Controls.Add( this.tcArrays );
         this.Controls.Add( this.paTop );
         this.Controls.Add( this.fcCacheLine );
         this.Name = "FrmCacheLineTrans";
         this.Text = "FrmCacheLineTrans";
         this.paTop.ResumeLayout( false );
         this.ResumeLayout( false );
      }
      #endregion

      /// <summary>
      /// One tab and grid per array, named as the controller names them.
      /// </summary>
      private void InitView()
      {
         // InitializeForm makes the same linear-or-physical choice for the same node and core, so
         // the address it shows matches this label.
         laAddress.Text = m_controller.UseLinearAddress(fcCacheLine.GetSelectedNode(), fcCacheLine.GetSelectedCore())
            ? "Linear Address" : "Physical Address";

         // Clearing first lets InitView run again when saved form data is loaded, without adding a
         // second set of tabs.
         tcArrays.TabPages.Clear();
         // The grid index is also the index into CacheNames, Fields and Data, so those three must
         // stay in step with each other.
         m_grids = new HDTGridControl[m_controller.CacheNames.Length];
         for (int cacheDex = 0; cacheDex < m_grids.Length; cacheDex++)
         {
            HDTGridControl grid = new HDTGridControl();
            grid.Dock = DockStyle.Fill;
            // Column 0 is the row-header column; hiding it leaves only field columns.
            grid.Cols.Hidden[0] = true;
            m_grids[cacheDex] = grid;

            TabPage page = new TabPage(m_controller.CacheNames[cacheDex]);
            page.Controls.Add(grid);
            tcArrays.TabPages.Add(page);
         }
         FillGrids(fcCacheLine.GetSelectedNode(), fcCacheLine.GetSelectedCore());
      }

      /// <summary>
      /// Rebuilds every grid from the controller's data of one core.
      /// </summary>
      private void FillGrids(int node, int core)
      {
         for (int cacheDex = 0; cacheDex < m_grids.Length; cacheDex++)
         {
            HDTGridControl grid = m_grids[cacheDex];
            CacheDisplayField[] fields = m_controller.Fields[cacheDex];
            // Each element is cast to CacheData below and gets one grid row; an empty list leaves
            // the grid with only its header row.
            ArrayList data = m_controller.Data(node, core, cacheDex);

            grid.BeginUpdate();
            // Row 0 and column 0 are headers, so data starts at (1,1): with 3 fields and 2
            // entries, the data fills rows 1 to 2 and columns 1 to 3.
            grid.ColCount = fields.Length;
            grid.RowCount = data.Count;
            for (int col = 0; col < fields.Length; col++)
            {
               grid[0, col + 1].Text = fields[col].Name;
            }
            for (int row = 0; row < data.Count; row++)
            {
               for (int col = 0; col < fields.Length; col++)
               {
                  CAGridObject caObject = new CAGridObject((CacheData)data[row], fields[col]);
                  // Every cell subscribes on its own, so an edit in any cell of any tab enables
                  // writing changes.
                  caObject.GridObject.OnDataChanged += new HDTGridObject.DataChangedDelegate(OnDataChanged);
                  grid.AddHDTGridObject(row + 1, col + 1, caObject.GridObject);
               }
            }
            grid.EndUpdate();
            // Columns are sized after EndUpdate so that the widths fit the new header and cell
            // text.
            FormUtilities.ResizeAllColumns(grid, GridResizeToFitOptions.IncludeHeaders);
         }
      }

      private void OnDataChanged(HDTGridObject gridObject, EventArgs e)
      {
         fcCacheLine.WriteChangeEnabled = true;
      }

      #region IHDTInitialize

      /// <summary>
      /// Takes node, core, linear and physical address in the order FrmCLTAll passes them and
      /// reads the line at once.
      /// </summary>
      public void InitializeForm(ArrayList objects)
      {
         // With null or fewer than four objects, nothing happens. The casts need boxed int and
         // ulong values.
         if (objects != null && objects.Count >= 4)
         {
            int node = (int)objects[0];
            int core = (int)objects[1];
            fcCacheLine.SetNodeCore(node, core);
            // The linear address comes from index 2 and the physical one from index 3. It is shown
            // as hex without a prefix, so 4096 becomes 1000.
            ulong address = m_controller.UseLinearAddress(node, core) ? (ulong)objects[2] : (ulong)objects[3];
            tbAddress.Text = address.ToString("X");
            // Acts as if Read were pressed, so the line is read at once for the node and core just
            // selected.
            fcCacheLine.ReadClickAction();
         }
      }

      #endregion

      #region Feature controller event handlers

      private void fcCacheLine_ReadClick(object sender, HDTFeatureControllerArgs e)
      {
         // Nothing is read when VerifyRefresh returns false.
         if (FormUtilities.VerifyRefresh(fcCacheLine))
         {
            this.Cursor = Cursors.WaitCursor;
            // The box text is parsed in base 16, so 1000 reads address 4096.
            m_controller.ReadCache(fcCacheLine.GetSelectedNode(), fcCacheLine.GetSelectedCore(), Convert.ToUInt64(tbAddress.Text, 16));
            // Freshly read data has no edits, so writing changes is turned off before the grids
            // are rebuilt.
            fcCacheLine.WriteChangeEnabled = false;
            FillGrids(fcCacheLine.GetSelectedNode(), fcCacheLine.GetSelectedCore());
            this.Cursor = Cursors.Default;
         }
      }

      private void fcCacheLine_WriteClick(object sender, HDTFeatureControllerArgs e)
      {
         // Each write handler uses the node and core from the event args, not from the selector,
         // and ends in WriteDone.
         m_controller.WriteChanges(e.currentNode, e.currentCore);
         WriteDone(e);
      }

      private void fcCacheLine_WriteAllClick(object sender, HDTFeatureControllerArgs e)
      {
         m_controller.WriteAll(e.currentNode, e.currentCore);
         WriteDone(e);
      }

      private void fcCacheLine_AllCoresWriteClick(object sender, HDTFeatureControllerArgs e)
      {
         m_controller.WriteChangesToAllCores(e.currentNode, e.currentCore);
         WriteDone(e);
      }

      private void fcCacheLine_AllCoresWriteAllClick(object sender, HDTFeatureControllerArgs e)
      {
         m_controller.WriteAllToAllCores(e.currentNode, e.currentCore);
         WriteDone(e);
      }

      private void fcCacheLine_AllNodesWriteClick(object sender, HDTFeatureControllerArgs e)
      {
         m_controller.WriteChangesToAllNodesCores(e.currentNode, e.currentCore);
         WriteDone(e);
      }

      private void fcCacheLine_AllNodesWriteAllClick(object sender, HDTFeatureControllerArgs e)
      {
         m_controller.WriteAllToAllNodesCores(e.currentNode, e.currentCore);
         WriteDone(e);
      }

      /// <summary>
      /// Redraws the grids so written fields show their new state.
      /// </summary>
      private void WriteDone(HDTFeatureControllerArgs e)
      {
         fcCacheLine.WriteChangeEnabled = false;
         FillGrids(e.currentNode, e.currentCore);
      }

      #endregion

      #region IHDTForm
      /// <summary>
      /// Carries the controller data; data saved on another platform is shown read-only.
      /// </summary>
      public FormDataObject FormData
      {
         get
         {
            // Only the controller data is saved; the grids are rebuilt from it when it is set.
            FormDataObject formData = new FormDataObject(this.m_featureName, this.Name);
            formData.ControllerData = m_controller.ControllerData;
            return formData;
         }
         set
         {
            if (value != null && value.ControllerData != null)
            {
               m_controller.ControllerData = value.ControllerData;
               // Buttons are disabled before InitView, but the grids are made read-only only after
               // it, because InitView replaces them with new grids.
               if (m_controller.ReaderMode)
               {
                  fcCacheLine.ButtonsEnabled = false;
               }
               InitView();
               if (m_controller.ReaderMode)
               {
                  foreach (HDTGridControl grid in m_grids)
                     grid.SetViewState(HDTGridState.READONLY);
               }
            }
         }
      }
      #endregion

      #region IHDTFeatureController Members

      public HDTFeatureController HDTFeatureController
      {
         get
         {
            return this.fcCacheLine;
         }
      }

      #endregion
   }
}
