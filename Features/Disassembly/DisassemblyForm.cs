/*
 * A Windows Forms window that shows a disassembly grid for one node and core, joining a
 * DisassemblyController, a DisassemblyGUIControl and an HDTFeatureController button bar.
 * Button-bar reads, writes and node/core changes go to the grid control or the controller. The
 * grid is redrawn after single steps, debug-ready assertions, breakpoint icon updates and writes.
 * Form state moves through the FormData property, which packs grid inputs, auto track, opcode
 * display and controller data into a serializable DisasmFormData. Files can instead hold only the
 * raw buffer, text or Perl scripts. The constructor hooks PropertyPage, JTagLib.Current and
 * JTagOperation events, and Disassembly_Closed removes them, so the two lists must be kept in
 * step.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Memory;
using static LANLETRA.HDT.Features.MemoryDump.MDController;

using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.Disassembly;
using LANLETRA.HDT.HDTLib.Memory;
using static LANLETRA.HDT.HDTLib.MemoryAddressInput;

using Syncfusion.Windows.Forms.Grid; 

namespace LANLETRA.HDT.Features.Disassembly 
{
	/// <summary>
	/// Summary description for DisassemblyForm.
	/// </summary>
	public class DisassemblyForm : Form, IPollDBReady, IHDTForm, IHDTSaveable, IHDTPrintable, ISaveToText, IHDTFeatureController, IHDTInitialize
	{
		/// <summary>
		/// Taken from the constructor's controller argument and shared with the grid control
		/// through Init; write, save, reader-mode and breakpoint calls all go through it.
		/// </summary>
		private DisassemblyController m_controller;
		protected System.Windows.Forms.Panel panel1;
		protected System.Windows.Forms.Panel panel2;
		/// <summary>
		/// Key for PropertyPage lookups, and the first line of print titles and text saves.
		/// </summary>
		protected string m_featureName; // needed for prop page

		protected LANLETRA.HDT.HDTLib.HDTFeatureController hdtFeatureController1;

		//Context Menu
		private System.Windows.Forms.ContextMenu ctxDisasmMenu;
		private System.Windows.Forms.MenuItem m_mnuLoad;
		private System.Windows.Forms.MenuItem m_mnuSave;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.Label lblAddrPageInfo;
		

		//Display
		protected DisassemblyGUIControl m_disasmGUIControl;
		
		protected bool m_displayOpcode = true;
	
		public DisassemblyForm( string featureName, IHDTController controller )
		{
			m_featureName = featureName;
			m_controller = controller as DisassemblyController;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
          
			// Must follow InitializeComponent, which creates m_disasmGUIControl; the controller is
			// handed over cast to DisassemblyGUIController.
			m_disasmGUIControl.Init( (DisassemblyGUIController) m_controller,0,0);
			m_disasmGUIControl.ShowSymbolsPanel( false );

			//Init feature controller
			hdtFeatureController1.WriteAllVisible = false;
			// These settings come after InitializeComponent and override its defaults of true, so
			// Write Change stays off until a cell turns dirty or data is loaded.
			hdtFeatureController1.WriteChangeEnabled = false;
			hdtFeatureController1.ShowAllNodeAllCoreOption = false;
			hdtFeatureController1.InitializeNodeCore( Platform.Current.CoresPerNode );
      
			//assign events
			m_controller.UpdateGridIcon += new DisassemblyGUIController.UpdateGridIconDelegate( m_controller_UpdateGridIcon );
			// Dirty cells turn Write Change back on through
			// m_disasmGUIControl_OnGridMemDataChanged.
			m_disasmGUIControl.OnGridMemDataChanged += new HDTGridObject.DataChangedDelegate( m_disasmGUIControl_OnGridMemDataChanged );
			m_disasmGUIControl.OnGridCellActivated += new GridCellActivated( m_disasmGUIControl_OnGridCellActivated );

			//Init Track rIP settings
			m_disasmGUIControl.AutoTrackEnabled = PropertyPage.GetBool( featureName, "Auto Track rIP" );
            
			// Read once here and again in PropertyPage_OnPropertyChanged whenever that property
			// changes.
			m_disasmGUIControl.m_ExitCommand = PropertyPage.GetString(m_featureName, "Step Over/Run Cursor Exit Command");

			//register for notification of property changes
			PropertyPage.OnPropertyChanged += new PropertyPage.PropertyChangedDelegate( PropertyPage_OnPropertyChanged );
			// Each of these subscriptions is removed in Disassembly_Closed; a new one added here
			// needs a matching removal there.
			JTagLib.Current.OnSingleStep   += new JTagLib.JTagDelegate( jtagLib_OnSingleStep );
			JTagOperation.OnDBReadyAssertedAll += new JTagOperation.JTagOperationDelegate( JTagOperation_OnDBReadyAssertedAll );
			this.Closed += new EventHandler( Disassembly_Closed );
		}

		/// <summary>
		/// Redraws the grid after every single step so it shows the target's new state.
		/// </summary>
		protected virtual void jtagLib_OnSingleStep(object sender, JTagArgs e)
		{
			m_disasmGUIControl.RefreshGrid();
		}

		protected virtual void JTagOperation_OnDBReadyAssertedAll( DBReadyState state)
		{
			// Acts when every debug-ready line is high, or else when this controller's own core
			// reports its DBReady state as set.
			if ( state == DBReadyState.ALL_HIGH ||
				 (m_controller != null &&
				 m_controller.core != null &&
				 m_controller.core.DBReadyState) )  //node doesn't have the controller if it hit a HW breakpoint
			{
				m_controller.RemoveTempHwBp(); //removes any HW breakpoints set that were used only for ResumeToCursorAddress

				m_disasmGUIControl.RefreshGrid();
			}
		}

		/// <summary>
		/// Returns the dialog's filter index: -1 when cancelled, 1 for a full .md form file, and 2
		/// or 3 for a raw buffer. The index is still returned after an IOException has been shown.
		/// </summary>
		public virtual int LoadFormData( bool refresh )
		{
			FileStream fs = null;
			int filterIdx = -1;

			try
			{

				string fileName = FormUtilities.LoadOpenFileDlg( "Memory Dump file - all (*.md)|*.md|Memory Dump file - buffer only (*.bin)|*.bin|All Files(*.*)|*.*", "", ref filterIdx );
				// An empty name means the dialog was cancelled, and nothing is loaded.
				if( fileName.Length < 1 ) 
				{
					return -1;
				}
				if ( filterIdx == 1 )
				{
					// If the file holds some other type, the as-cast yields null and the FormData
					// setter ignores it.
					this.FormData = FormUtilities.LoadFormData( fileName ) as DisasmFormData;
				}
				else
				{
					// read buffer from file
					fs = new FileStream( fileName, FileMode.Open );
					// Both the .bin filter and All Files (index 3) read the file as a raw buffer.
					m_disasmGUIControl.LoadBuffer( fs );

					// check to see if we are in reader mode and update the gui
					if (m_controller.ReaderMode)
					{
						m_disasmGUIControl.SetReaderMode( true );
						// Reader mode disables the whole button bar; otherwise Write Change is
						// enabled so the loaded buffer can be written to the target.
						hdtFeatureController1.ButtonsEnabled = false;
					}
					else
					{
						m_disasmGUIControl.SetReaderMode( false );
						hdtFeatureController1.WriteChangeEnabled = true; 
					}
				}

				if ( refresh )
					m_disasmGUIControl.RefreshGrid();
			}
			catch( IOException ioe )
			{
				// Only IOException is caught here; the finally block closes the stream on every
				// path.
				MessageBox.Show( ioe.Message, "Disassembly: Load Error" );
			}
			finally
			{
				// clean up
				if( fs != null ) fs.Close();
			}
			return filterIdx;
		}

		/// <summary>
		/// When VerifyRefresh allows the read, a failed ReadTarget shows the controller's error,
		/// but UpdateThingsAfterRead still runs.
		/// </summary>
		protected virtual void hdtFeatureController1_ReadClick(object sender, HDTFeatureControllerArgs e)
		{
		  if (FormUtilities.VerifyRefresh( hdtFeatureController1) )
		  {
		    bool result = m_disasmGUIControl.ReadTarget();
		    if( !result )
		    {
		  	    MessageBox.Show( m_controller.ErrorMessage );
		    }
		    m_disasmGUIControl.UpdateThingsAfterRead();
		  }
		  // Write Change is cleared even when the refresh is declined.
		  hdtFeatureController1.WriteChangeEnabled = false;
		}

		/// <summary>
		/// Passes the bar's new node and core to the grid control, then redraws.
		/// </summary>
		protected virtual void hdtFeatureController1_SelectedNodeCoreChanged(object sender, HDTFeatureControllerArgs e)
		{
			//The gui was asking for disabled nodes and cores to nothing.  Now it's updating the context on nodes/cores
			//Update node/core
			m_disasmGUIControl.UpdateDataOnNodeCoreChanged( hdtFeatureController1.GetSelectedNode(), hdtFeatureController1.GetSelectedCore() ); 
			
			m_disasmGUIControl.RefreshGrid();
		}

		protected virtual void hdtFeatureController1_WriteClick(object sender, HDTFeatureControllerArgs e)
		{
			m_controller.WriteChangesToTarget(); // readerMode cannot have been enabled if we're writing

			// After writing, no changes are pending until a cell becomes dirty again.
			hdtFeatureController1.WriteChangeEnabled = false;

			// force a grid refresh to clear the Write Change marks on each changed cell
			m_disasmGUIControl.RefreshGrid();
		}

		/// <summary>
		/// Removing with new delegate instances works because delegates compare equal when target
		/// and method match.
		/// </summary>
		private void Disassembly_Closed(object sender, EventArgs e)
		{
			 JTagLib.Current.OnSingleStep -= new JTagLib.JTagDelegate( jtagLib_OnSingleStep );
			 JTagOperation.OnDBReadyAssertedAll -= new JTagOperation.JTagOperationDelegate( JTagOperation_OnDBReadyAssertedAll );
			 PropertyPage.OnPropertyChanged -= new PropertyPage.PropertyChangedDelegate( PropertyPage_OnPropertyChanged );
			 m_mnuLoad.Click -= new EventHandler(m_mnuLoad_Click);
			 m_mnuSave.Click -= new EventHandler(m_mnuSave_Click); 
			 m_disasmGUIControl.OnGridCellActivated -= new GridCellActivated( m_disasmGUIControl_OnGridCellActivated );
			 m_disasmGUIControl.Dispose();
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DisassemblyForm));
			this.hdtFeatureController1 = new LANLETRA.HDT.HDTLib.HDTFeatureController();
			this.m_disasmGUIControl = new LANLETRA.HDT.HDTLib.Disassembly.DisassemblyGUIControl();
			this.ctxDisasmMenu = new System.Windows.Forms.ContextMenu();
			this.m_mnuLoad = new System.Windows.Forms.MenuItem();
			this.m_mnuSave = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.lblAddrPageInfo = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// hdtFeatureController1
			// 
			this.hdtFeatureController1.ButtonsEnabled = true;
			this.hdtFeatureController1.ButtonsVisible = true;
			this.hdtFeatureController1.CoresVisible = true;
			this.hdtFeatureController1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.hdtFeatureController1.Location = new System.Drawing.Point(0, 48);
			this.hdtFeatureController1.Name = "hdtFeatureController1";
			this.hdtFeatureController1.NodeCoreEnabled = true;
			this.hdtFeatureController1.NodesVisible = true;
			this.hdtFeatureController1.RefreshEnabled = true;
			this.hdtFeatureController1.ShowAllNodeAllCoreOption = true;
			this.hdtFeatureController1.Size = new System.Drawing.Size(816, 24);
			this.hdtFeatureController1.TabIndex = 0;
			this.hdtFeatureController1.WriteAllEnabled = true;
			this.hdtFeatureController1.WriteAllVisible = true;
			this.hdtFeatureController1.WriteChangeEnabled = true;
			this.hdtFeatureController1.WriteChgVisible = true;
			this.hdtFeatureController1.ReadClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_ReadClick);
			this.hdtFeatureController1.WriteClick += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_WriteClick);
			this.hdtFeatureController1.SelectedNodeCoreChanged += new LANLETRA.HDT.HDTLib.HDTFeatureController.HDTFeatureControllerDelegate(this.hdtFeatureController1_SelectedNodeCoreChanged);
			// 
			// m_disasmGUIControl
			// 
			this.m_disasmGUIControl.AutoTrackEnabled = false;
			this.m_disasmGUIControl.ContextMenu = this.ctxDisasmMenu;
			this.m_disasmGUIControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_disasmGUIControl.Location = new System.Drawing.Point(0, 0);
			this.m_disasmGUIControl.Name = "m_disasmGUIControl";
			this.m_disasmGUIControl.ShowMemAddressInput = true;
			this.m_disasmGUIControl.Size = new System.Drawing.Size(816, 365);
			this.m_disasmGUIControl.TabIndex = 0;
			// 
			// ctxDisasmMenu
			// 
			this.ctxDisasmMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.m_mnuLoad,
																						  this.m_mnuSave,
																						  this.menuItem3});
			// 
			// m_mnuLoad
			// 
			this.m_mnuLoad.Index = 0;
			this.m_mnuLoad.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.m_mnuLoad.Text = "Load";
			this.m_mnuLoad.Click += new System.EventHandler(this.m_mnuLoad_Click);
			// 
			// m_mnuSave
			// 
			this.m_mnuSave.Index = 1;
			this.m_mnuSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.m_mnuSave.Text = "Save As...";
			this.m_mnuSave.Click += new System.EventHandler(this.m_mnuSave_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 2;
			this.menuItem3.Text = "-";
			// 
			// panel1
			// 
			this.panel1.ContextMenu = this.ctxDisasmMenu;
			this.panel1.Controls.Add(this.lblAddrPageInfo);
			this.panel1.Controls.Add(this.hdtFeatureController1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 365);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(816, 72);
			this.panel1.TabIndex = 0;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.m_disasmGUIControl);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(816, 365);
			this.panel2.TabIndex = 1;
			// 
			// lblAddrPageInfo
			// 
			this.lblAddrPageInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lblAddrPageInfo.Location = new System.Drawing.Point(0, 16);
			this.lblAddrPageInfo.Name = "lblAddrPageInfo";
			this.lblAddrPageInfo.Size = new System.Drawing.Size(816, 32);
			this.lblAddrPageInfo.TabIndex = 1;
			// 
			// DisassemblyForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(816, 437);
			this.ContextMenu = this.ctxDisasmMenu;
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Name = "DisassemblyForm";
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#region Class property members

		/// <summary>
		/// The getter builds a fresh snapshot on each call; the setter applies a loaded one.
		/// </summary>
		public virtual FormDataObject FormData
		{ 
			get
			{
				DisasmFormData data = new DisasmFormData( this );

				data.MemInputs = m_disasmGUIControl.GetMemoryInputs(); 
				data.m_autoTrack = m_disasmGUIControl.AutoTrackEnabled; 
				data.m_autoTrackSel = m_disasmGUIControl.SelectedAutoTrack; 
				data.m_displayOpcode = m_disasmGUIControl.DisplayOpcode;
				data.ControllerData = m_controller.ControllerData;

				return data;
			}
			set 
			{
				// Null and values of other FormDataObject types are ignored.
				if( value is DisasmFormData )
				{
					DisasmFormData data = value as DisasmFormData;
					// Address input and memory inputs are applied only when present, so missing
					// ones leave the current grid values as they are.
					if( data.m_memAddrInputData != null ) m_disasmGUIControl.MemAddrInputControlData = data.m_memAddrInputData; 

					if( data.MemInputs != null ) m_disasmGUIControl.SetMemoryInputs( data.MemInputs ); 

					m_disasmGUIControl.AutoTrackEnabled = data.m_autoTrack; 
					m_disasmGUIControl.DisplayOpcode = data.m_displayOpcode;
					
					m_controller.ControllerData = data.ControllerData;
					// Called after ControllerData is replaced, so registration applies to the
					// newly loaded controller data.
					m_controller.RegisterBpChangedEvents();

					// check to see if we are in reader mode and update the gui
					if (m_controller.ReaderMode)
					{
						m_disasmGUIControl.SetReaderMode( true );
						hdtFeatureController1.ButtonsEnabled = false;
					}
					else
					{
						m_disasmGUIControl.SetReaderMode( false );
						hdtFeatureController1.WriteChangeEnabled = true; 
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Debug-ready polling is requested only while auto track is on; assignments are ignored.
		/// </summary>
		public bool PollDBReady
		{
			get { return m_disasmGUIControl.AutoTrackEnabled; }
			set { }
		}


		/// <summary>
		/// Only the two named properties are handled; any other property change does nothing.
		/// </summary>
		private void PropertyPage_OnPropertyChanged( PropertyPageArgs e)
		{
			//read property page values
			if ( e.Property.Name == "Auto Track rIP" )
			{
				m_disasmGUIControl.AutoTrackEnabled = PropertyPage.GetBool( m_featureName, "Auto Track rIP" );
			}
			else if( e.Property.Name == "Step Over/Run Cursor Exit Command" )
			{
				m_disasmGUIControl.m_ExitCommand = PropertyPage.GetString(m_featureName, "Step Over/Run Cursor Exit Command");
			}
		}

		#region context menu stuff

		private void m_mnuLoad_Click(object sender, System.EventArgs e)
		{
			LoadFormData(true);
		}

		private void m_mnuSave_Click(object sender, System.EventArgs e)
		{
			SaveFormAs();
		}

		/// <summary>
		/// PerformSave relies on the filter order: 1 .md, 2 .bin, 3 .txt, and 4 and 5 for the Perl
		/// files added only on internal builds.
		/// </summary>
		public virtual void SaveFormAs()
		{
			SaveFileDialog saveDlg = new SaveFileDialog();
			saveDlg.Filter = "Memory Dump file - all (*.md)|*.md|Memory Dump file - buffer only (*.bin)|*.bin|Text File (*.txt)|*.txt";
			if( Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL )
			{
				saveDlg.Filter += "|Perl Refresh File (*.pl)|*.pl|Perl Write Changes File (*.pl)|*.pl";
			}

			if( saveDlg.ShowDialog() == DialogResult.OK ) 
			{
				PerformSave( saveDlg.FileName, saveDlg.FilterIndex );
			}	
		}

		/// <summary>
		/// FileMode.Create truncates any existing file, so the Seek to end leaves the position at
		/// 0.
		/// </summary>
		protected void PerformSave( string fileName, int filterIdx )
		{
			FileStream fs = null;
			try 
			{
				fs = new FileStream( fileName, FileMode.Create );
				StreamWriter wr = new StreamWriter( fs ); 
				wr.BaseStream.Seek( 0, SeekOrigin.End );

				// Index 1 serializes FormData straight to fs, and index 2 lets the controller
				// write the buffer to fs. Indexes 3 to 5 go through the StreamWriter.
				if ( filterIdx == 1 )
				{
					//<save form data>
					BinaryFormatter binaryWrite= new BinaryFormatter();
					binaryWrite.Serialize( fs, this.FormData );
				}
				else if ( filterIdx == 2 )
				{
					//save buffer to buffer file
					m_controller.SaveBuffer( fs );
				}
				else if ( filterIdx == 3 )
				{
					SaveToText( wr );
				}
				else if ( filterIdx == 4 )
				{
					//We will use the perl script as the createSNM script to pass SANs to the perl
					//memory refresh script.  This way we have just one addressList maintained.  Since we only need
					//to do this if they intend to write memory, let's move the createSNM script intelligence into the controller.
					m_controller.SavePerlCodeRefresh( wr );
				}
				else if ( filterIdx == 5 )
				{
					//We will use the perl script as the createSNM script to pass SANs to the perl
					//memory refresh script.  This way we have just one addressList maintained.  Since we only need
					//to do this if they intend to write memory, let's move the createSNM script intelligence into the controller.
					m_controller.SavePerlCodeWriteChanges( wr );
				}
				// The StreamWriter buffers its text, and closing only fs in finally would not
				// flush it.
				wr.Flush();
			} 
			catch( Exception ioe ) 
			{ 
				// Any exception, not only I/O, is reported here instead of propagating.
				System.Windows.Forms.MessageBox.Show( ioe.Message, "Save Error");
			} 
			finally 
			{
				// clean up the file
				if( fs != null ) fs.Close();
			}
		}

		public bool SaveEnabled() {return true;}
		public bool SaveAsEnabled() {return true;}
		/// <summary>
		/// No file name is remembered, so Save always opens the Save As dialog.
		/// </summary>
		public void SaveForm() 
		{
			SaveFormAs();
		}

		/// <summary>
		/// Explicit interface member that loads with a refresh and discards the filter index.
		/// </summary>
		void IHDTSaveable.LoadFormData() 
		{
			LoadFormData( true );
		}

		#endregion

		#region IHDTPrintable Members

		public System.Drawing.Printing.PrintDocument GetPrintDocument()
		{
			// The print title is the feature name and controller description, followed by the
			// current memory inputs on a second line.
			string title = m_featureName + HDTFeatureController.Description;
			title = title + Environment.NewLine + m_disasmGUIControl.GetMemoryInputsDisplayString();
			return FormUtilities.GetPrintDocument( m_disasmGUIControl.DisplayGrid, title );
		}

		#endregion

		#region ISaveToText Members

		/// <summary>
		/// Writes a blank line, the feature name, the selected node and core, then the grid
		/// contents.
		/// </summary>
		public void SaveToText( StreamWriter streamWriter )
		{
			streamWriter.WriteLine();
			streamWriter.WriteLine( m_featureName );
			streamWriter.WriteLine();
			streamWriter.WriteLine( "Node : " + this.hdtFeatureController1.GetSelectedNode() + ", Core : " + this.hdtFeatureController1.GetSelectedCore() );
			streamWriter.WriteLine();
			m_disasmGUIControl.SaveToTextFile( streamWriter );
		}

		#endregion

		#region IHDTFeatureController Members

		public HDTFeatureController HDTFeatureController
		{
			get{ return hdtFeatureController1; }
		}

		#endregion

		#region IHDTInitialize Members

		/// <summary>
		/// Set the address input from the MemAddrInputControlData another feature opens this one with,
		/// with auto track off so Refresh disassembles there
		/// </summary>
		public void InitializeForm(System.Collections.ArrayList objects)
		{
			// Only the first element is examined; anything else leaves the form unchanged.
			if (objects != null && objects.Count > 0 && objects[0] is MemAddrInputControlData)
			{
				m_disasmGUIControl.MemAddrInputControlData = objects[0] as MemAddrInputControlData;
				m_disasmGUIControl.AutoTrackEnabled = false;
			}
		}

		#endregion

		/// <summary>
		/// Only a DIRTY state enables Write Change; other states never disable it.
		/// </summary>
		private void m_disasmGUIControl_OnGridMemDataChanged(HDTGridObject gridObject, EventArgs e)
		{
			if( gridObject.DataState == VALUE_STATUS.DIRTY )
			{
				//show the write change button as enabled
				hdtFeatureController1.WriteChangeEnabled = true;
			}
		}

		/// <summary>
		/// The breakpointChange flag is not used; every notification redraws the grid.
		/// </summary>
		private void m_controller_UpdateGridIcon( bool breakpointChange)
		{
			m_disasmGUIControl.RefreshGrid();
		}

		/// <summary>
		/// Shows the text of the activated cell under the grid.
		/// </summary>
		private void m_disasmGUIControl_OnGridCellActivated( HDTGridControl sender, string currCellInfo )
		{
			lblAddrPageInfo.Text = currCellInfo;
		}

		#region
		//CLASS DATA MEMBERS =============================================================
		[Serializable]
		public class DisasmFormData : FormDataObject
		{
			/// <summary>
			/// Fields saved with the form; m_memAddrInputData is read when present but not written
			/// by GetObjectData.
			/// </summary>
			public MemoryInputs			MemInputs;			
			public MemAddrInputControlData m_memAddrInputData;
			public bool					m_autoTrack;		
			public string				m_autoTrackSel;	
			public bool					m_displayOpcode;
			
			public DisasmFormData( Form f ) : base( FeatureNames.DisassemblyForm, f.Name ){}

			/// <summary>
			/// Each optional field is read in its own try block, so a missing key gives a default:
			/// null inputs, auto track false, selection empty, opcode display true.
			/// </summary>
			public DisasmFormData( SerializationInfo info, StreamingContext context ) : base( info, context )
			{
				try {m_memAddrInputData	= info.GetValue("m_memAddrInputData",typeof(MemAddrInputControlData)) as MemAddrInputControlData; } catch(Exception ) {m_memAddrInputData= null; }
				try {MemInputs = (MemoryInputs) info.GetValue("DisasmForm_MemInputs", typeof(MemoryInputs));} catch( Exception ) { MemInputs = null; }
				// Falls back to the m_MDControllerData key when the base constructor left
				// ControllerData null; this read is not guarded, so a missing key there fails the
				// load.
				if ( ControllerData == null )
				{ ControllerData = info.GetValue("m_MDControllerData",typeof(MDControllerData)) as MDControllerData; }

				try{ m_autoTrack = (bool) info.GetValue("m_autoTrack", typeof(bool));} catch {m_autoTrack = false ;}
				try{ m_autoTrackSel = (string)info.GetValue("m_autoTrackSel",typeof(string));} catch {m_autoTrackSel = ""; }
				try{ m_displayOpcode	= (bool)info.GetValue("m_displayOpcode", typeof(bool)); } catch{ m_displayOpcode = true;}
			}

			/// <summary>
			/// The base call writes the shared FormDataObject data first; only the
			/// disassembly-specific fields are added after it.
			/// </summary>
			public override void GetObjectData( SerializationInfo info, StreamingContext context)
			{
				//GetSpace for this object
				base.GetObjectData( info, context );

				//Serialize Common Objects
				info.AddValue("DisasmForm_MemInputs", MemInputs );
				
				info.AddValue("m_autoTrack", m_autoTrack );
				info.AddValue("m_autoTrackSel", m_autoTrackSel ); 
				info.AddValue("m_displayOpcode", m_displayOpcode);
			}
			

		}
		#endregion

	}
}
