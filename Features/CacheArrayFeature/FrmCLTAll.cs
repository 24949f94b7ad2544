/*
 * Takes a memory address, translates it to linear and physical form, and opens a cache line view
 * for each checked cache: data, instruction or L2. The constructor builds the node and core
 * selector, restores the node and core saved under the feature name, and then binds the address
 * input to that core. The Translate click reads the selected node, core and address fields and
 * passes them as one list to every view it opens. The node and core controller is given to the
 * host through the feature controller property.
 */
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.HDTLib;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LANLETRA.HDT.Functions.Memory;

namespace LANLETRA.HDT.Features.CacheArrayFeature
{
   public class FrmCLTAll: Form, IHDTForm, IHDTFeatureController
   {
      private MemoryAddressInput memoryAddressInput;
      private Label laAddress;
      private CheckBox cbDCache;
      private CheckBox cbICache;
      private CheckBox cbL2Cache;
      private Button buTranslate;
      private HDTFeatureController nodeCoreController;

      /// <summary>
      /// Required designer variable.
      /// </summary>
      private Container components = null;
      /// <summary>
      /// Key under which the saved "Open with Node" and "Open with Core" values are read; FormData
      /// also reports it.
      /// </summary>
      string m_featureName;

      public FrmCLTAll(string featureName, CacheLineTransController c)
      {
         InitializeComponent();
         m_featureName = featureName;
         // InitializeComponent sets ButtonsVisible to true, so this line must run after it for the
         // buttons to stay hidden.
         nodeCoreController.ButtonsVisible = false;
         // Must come before reading the selection below, because the node and core list is built
         // here.
         nodeCoreController.InitializeNodeCore( LANLETRA.HDT.Functions.PCB.Platform.Current.CoresPerNode );
         // The saved node and core replace the default selection before the address input is
         // bound to the selected core.
         nodeCoreController.SetNodeCore(PropertyPage.GetNode(m_featureName, "Open with Node"), PropertyPage.GetCore(m_featureName, "Open with Core"));
         LANLETRA.HDT.Functions.PCB.Core core = LANLETRA.HDT.Functions.PCB.Platform.Current[nodeCoreController.GetSelectedNode(), nodeCoreController.GetSelectedCore()];
         // The address input is bound to the core selected at construction, and nothing in this
         // form rebinds it when the selection changes later.
         memoryAddressInput.Init(core, false);
         memoryAddressInput.UseAddressOnly = true;
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
         // When disposing is false, the designer container is left alone and only the base cleanup
         // runs.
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
         this.memoryAddressInput = new HDTLib.MemoryAddressInput();
         this.laAddress = new System.Windows.Forms.Label();
         this.cbDCache = new System.Windows.Forms.CheckBox();
         this.cbICache = new System.Windows.Forms.CheckBox();
         this.cbL2Cache = new System.Windows.Forms.CheckBox();
         this.buTranslate = new System.Windows.Forms.Button();
         this.nodeCoreController = new LANLETRA.HDT.HDTLib.HDTFeatureController();
         this.SuspendLayout();
         // 
         // memoryAddressInput
         // 
         this.memoryAddressInput.AddrType = LANLETRA.HDT.Functions.Memory.ADDRESS_TYPE.LINEAR;
         this.memoryAddressInput.AutoPhysType = false;
         this.memoryAddressInput.core = null;
         this.memoryAddressInput.DisplaySize = HDTLib.DataDisplayType.DISP_64BIT;
         this.memoryAddressInput.Dock = System.Windows.Forms.DockStyle.Top;
         this.memoryAddressInput.Location = new System.Drawing.Point( 0, 0 );
         this.memoryAddressInput.Name = "memoryAddressInput";
         this.memoryAddressInput.Size = new System.Drawing.Size( 568, 59 );
         this.memoryAddressInput.TabIndex = 1;
         this.memoryAddressInput.UseDisplaySize = false;
         // 
         // laAddress
         // 
         this.laAddress.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
         this.laAddress.Location = new System.Drawing.Point( 8, 40 );
         this.laAddress.Name = "laAddress";
         this.laAddress.Size = new System.Drawing.Size( 376, 23 );
         this.laAddress.TabIndex = 3;
         // 
         // cbDCache
         // 
         this.cbDCache.Location = new System.Drawing.Point( 32, 64 );
         this.cbDCache.Name = "cbDCache";
         this.cbDCache.Size = new System.Drawing.Size( 112, 24 );
         this.cbDCache.TabIndex = 4;
         this.cbDCache.Text = "Data Cache";
         // 
         // cbICache
         // 
         this.cbICache.Location = new System.Drawing.Point( 120, 64 );
         this.cbICache.Name = "cbICache";
         this.cbICache.Size = new System.Drawing.Size( 112, 24 );
         this.cbICache.TabIndex = 5;
         this.cbICache.Text = "Instruction Cache";
         // 
         // cbL2Cache
         // 
         this.cbL2Cache.Location = new System.Drawing.Point( 232, 64 );
         this.cbL2Cache.Name = "cbL2Cache";
         this.cbL2Cache.Size = new System.Drawing.Size( 112, 24 );
         this.cbL2Cache.TabIndex = 6;
         this.cbL2Cache.Text = "L2 Cache";
         // 
         // buTranslate
         // 
         this.buTranslate.Location = new System.Drawing.Point( 400, 64 );
         this.buTranslate.Name = "buTranslate";
         this.buTranslate.Size = new System.Drawing.Size( 88, 24 );
         this.buTranslate.TabIndex = 7;
         this.buTranslate.Text = "Translate";
         this.buTranslate.Click += new System.EventHandler( this.buTranslate_Click );
         // 
         // nodeCoreController
         // 
         this.nodeCoreController.ButtonsEnabled = true;
         this.nodeCoreController.ButtonsVisible = true;
         this.nodeCoreController.CoresVisible = true;
         this.nodeCoreController.Dock = System.Windows.Forms.DockStyle.Bottom;
         this.nodeCoreController.Location = new System.Drawing.Point( 0, 293 );
         this.nodeCoreController.Name = "nodeCoreController";
         this.nodeCoreController.NodeCoreEnabled = true;
         this.nodeCoreController.NodesVisible = true;
         this.nodeCoreController.RefreshEnabled = true;
         this.nodeCoreController.ShowAllNodeAllCoreOption = true;
         this.nodeCoreController.Size = new System.Drawing.Size( 568, 24 );
         this.nodeCoreController.TabIndex = 8;
         this.nodeCoreController.WriteAllEnabled = true;
         this.nodeCoreController.WriteAllVisible = true;
         this.nodeCoreController.WriteChangeEnabled = true;
         this.nodeCoreController.WriteChgVisible = true;
         // 
         // FrmCLTAll
         // 
         this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
         this.ClientSize = new System.Drawing.Size( 568, 317 );
         this.Controls.Add( this.nodeCoreController );
         this.Controls.Add( this.buTranslate );
         this.Controls.Add( this.cbL2Cache );
         this.Controls.Add( this.cbICache );
         this.Controls.Add( this.cbDCache );
         this.Controls.Add( this.laAddress );
         this.Controls.Add( this.memoryAddressInput );
         this.Name = "FrmCLTAll";
         this.Text = "FrmCLTAll";
         this.ResumeLayout( false );

      }
      #endregion

      /// <summary>
      /// Shows the translated address, then opens one line view per checked cache, each given the
      /// same argument list. If no box is checked, only the label changes.
      /// </summary>
      private void buTranslate_Click( object sender, System.EventArgs e )
      {
         MemoryInputs inputs = memoryAddressInput.GetMemInputs(true);
         ulong one = 0;
         ulong two = 0;
         // The first out value is shown and passed as the linear address and the second as the
         // physical one, so swapping the arguments would swap both the label and list items two
         // and three.
         inputs.GetLinearAndPhys(out one, out two);
         // X8 pads to at least eight hex digits, so 0x1234 shows as 00001234. Wider values print
         // in full.
         laAddress.Text = string.Format("{0:X8} (Linear) = {1:X8} (Physical)", one, two);
         // The order is positional and read by the opened views: node, core, linear, physical,
         // address type, segment offset, segment.
         ArrayList items = new ArrayList();
         items.Add(nodeCoreController.GetSelectedNode());
         items.Add(nodeCoreController.GetSelectedCore());
         items.Add(one);
         items.Add(two);
         items.Add(memoryAddressInput.AddrType);
         items.Add(memoryAddressInput.SegOffsetValue);
         items.Add(memoryAddressInput.SegValue);
         // Each box is checked on its own, so one click can open all three views, and they all
         // receive the same ArrayList instance.
         if (cbDCache.Checked)
            HDTGlobals.HDTApplication.CreateFeature(FeatureNames.DCacheLineTransForm, true, items);
         if (cbICache.Checked)
            HDTGlobals.HDTApplication.CreateFeature(FeatureNames.ICacheLineTransForm, true, items);
         if (cbL2Cache.Checked)
            HDTGlobals.HDTApplication.CreateFeature(FeatureNames.L2CacheLineTransForm, true, items);
      }

      protected override bool ProcessDialogChar( char charCode )
      {
         // Mnemonic keys are handled before the default dialog processing.
         if( ProcessMnemonic( charCode ) )
            return true;
         return base.ProcessDialogChar( charCode );
      }

      #region IHDTForm
      public FormDataObject FormData
      {
         get
         {
            // A new object is built on each read, and assigning to this property has no effect.
            return new FormDataObject(this.m_featureName, this.Name);
         }
         set
         {
         }
      }
      #endregion

      #region IHDTFeatureController Members

      /// <summary>
      /// This is the same selector that supplies the node and core for Translate, so the host and
      /// the form share one selection.
      /// </summary>
      public HDTFeatureController HDTFeatureController
      {
         get
         {
            return this.nodeCoreController;
         }
      }

      #endregion
   }
}
