/*
 * Shows a borderless, centered "Locating Possum..." window with a progress bar on its own thread
 * while other code keeps working. ShowSplashScreen starts the thread, and ShowForm creates the
 * form on that thread and runs its message loop. ProgBarIncrement and ProgBarReset pass bar
 * changes to that thread with Invoke, and CloseForm ends the loop and clears the two shared static
 * fields. Callers use only the static methods and never hold the form, and the progress calls do
 * nothing until ShowSplashScreen's thread has created the form's window.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace LANLETRA.HDT.HDTMain
{
    public class FrmPossumLocate : System.Windows.Forms.Form
    {
        public Syncfusion.Windows.Forms.Tools.ProgressBarAdv progressBarAdv1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Only one splash form exists at a time, and CloseForm clears both fields so
        /// ShowSplashScreen can start a new one.
        /// </summary>
        static private FrmPossumLocate ms_frmPossumLocate = null ;
        /// <summary>
        /// The thread running the form's message loop; it is null before ShowSplashScreen and after
        /// CloseForm.
        /// </summary>
        static private Thread ms_oThread = null ;

        public FrmPossumLocate()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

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
        #region Show and Hide Screen Functions

        static public void ShowSplashScreen()
        {
            // ShowForm sets this field on the new thread, so the guard works only once that thread
            // has created the form.
            if ( ms_frmPossumLocate != null )
            {
                //form is already loaded
                return;
            }
            // The form runs its own message loop on a separate thread so it keeps painting while
            // the caller searches for the probe. Background means it never keeps the process
            // alive, and STA is needed by Windows Forms.
            ms_oThread = new Thread( new ThreadStart(FrmPossumLocate.ShowForm));
            ms_oThread.IsBackground = true ;
            ms_oThread.ApartmentState = ApartmentState.STA ;
            ms_oThread.Start();
        }

        #region Progress bar control functions
        /// <summary>
        /// The bar's Maximum is 30, so thirty increments fill it. Calls made before the thread has
        /// created the form are ignored.
        /// </summary>
        static public void ProgBarIncrement()
        {
            // Reading the field once into a local means a CloseForm that sets it to null between
            // the check and Invoke cannot cause a null reference here.
            FrmPossumLocate frm = ms_frmPossumLocate;
            if(frm != null && frm.IsHandleCreated)
                frm.Invoke(new MethodInvoker(frm.IncrementBar));
        }
        static public void ProgBarReset()
        {
            FrmPossumLocate frm = ms_frmPossumLocate;
            if( frm != null && frm.IsHandleCreated)
                frm.Invoke(new MethodInvoker(frm.ResetBar));
        }
        private void IncrementBar()
        {
            // Increments past the Maximum of 30 are ignored, so the bar stays full instead of
            // going out of range.
            if (progressBarAdv1.Value < progressBarAdv1.Maximum)
                progressBarAdv1.Value += 1;
        }
        private void ResetBar()
        {
            progressBarAdv1.Value = 0;
        }

        #endregion

        /// <summary>
        /// Runs on the splash thread; Application.Run blocks there until the form closes, and then
        /// the thread ends.
        /// </summary>
        static private void ShowForm()
        {
            ms_frmPossumLocate = new FrmPossumLocate();
            Application.Run( ms_frmPossumLocate );
        }

        static public void CloseForm()
        {
            if (ms_oThread != null)
            {
                // The form is closed on its own thread, which ends its message loop; the thread is
                // stopped only if the form has no window yet. Both references are set to null afterwards.
                if ( ms_frmPossumLocate != null && ms_frmPossumLocate.IsHandleCreated )
                {
                    ms_frmPossumLocate.Invoke( new MethodInvoker( ms_frmPossumLocate.Close ) );
                    // Waits until Application.Run has returned on the splash thread, so the fields
                    // are cleared only after the loop has ended.
                    ms_oThread.Join();
                }
                else
                {
                    ms_oThread.Abort();
                }
            }
            ms_oThread = null;

            if ( ms_frmPossumLocate != null )
            {
                ms_frmPossumLocate.Close();
            }    
            ms_frmPossumLocate = null;
        }

        #endregion
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmPossumLocate));
            this.progressBarAdv1 = new Syncfusion.Windows.Forms.Tools.ProgressBarAdv();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarAdv1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // progressBarAdv1
            // 
            this.progressBarAdv1.BackGradientEndColor = System.Drawing.Color.White;
            this.progressBarAdv1.BackGradientStartColor = System.Drawing.Color.LightGray;
            this.progressBarAdv1.BackMultipleColors = new System.Drawing.Color[0];
            this.progressBarAdv1.BackSegments = false;
            this.progressBarAdv1.BackTubeEndColor = System.Drawing.Color.White;
            this.progressBarAdv1.BackTubeStartColor = System.Drawing.Color.LightGray;
            this.progressBarAdv1.BorderColor = System.Drawing.Color.Black;
            this.progressBarAdv1.BorderSingle = System.Windows.Forms.ButtonBorderStyle.None;
            this.progressBarAdv1.CustomWaitingRender = false;
            this.progressBarAdv1.FontColor = System.Drawing.Color.White;
            this.progressBarAdv1.ForeColor = System.Drawing.Color.Green;
            this.progressBarAdv1.ForegroundImage = null;
            this.progressBarAdv1.GradientEndColor = System.Drawing.Color.Lime;
            this.progressBarAdv1.GradientStartColor = System.Drawing.Color.Red;
            this.progressBarAdv1.Location = new System.Drawing.Point(29, 56);
            this.progressBarAdv1.Maximum = 30;
            this.progressBarAdv1.MultipleColors = new System.Drawing.Color[0];
            this.progressBarAdv1.Name = "progressBarAdv1";
            this.progressBarAdv1.ProgressFallbackStyle = Syncfusion.Windows.Forms.Tools.ProgressBarStyles.Tube;
            this.progressBarAdv1.SegmentWidth = 4;
            this.progressBarAdv1.Size = new System.Drawing.Size(120, 16);
            this.progressBarAdv1.Step = 1;
            this.progressBarAdv1.TabIndex = 0;
            this.progressBarAdv1.Text = "progressBarAdv1";
            this.progressBarAdv1.TextVisible = false;
            this.progressBarAdv1.ThemesEnabled = false;
            this.progressBarAdv1.TubeEndColor = System.Drawing.Color.Black;
            this.progressBarAdv1.TubeStartColor = System.Drawing.Color.Red;
            this.progressBarAdv1.Value = 0;
            this.progressBarAdv1.WaitingGradientInterval = 1;
            this.progressBarAdv1.WaitingGradientWidth = 400;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(40, 24);
            this.label1.Name = "label1";
            this.label1.TabIndex = 1;
            this.label1.Text = "Locating Possum...";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.progressBarAdv1);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(0, -5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(177, 94);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Enter += new System.EventHandler(this.groupBox1_Enter);
            // 
            // FrmPossumLocate
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(176, 88);
            this.Controls.Add(this.groupBox1);
            this.DockPadding.Top = -1;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FrmPossumLocate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Locating Possum...";
            ((System.ComponentModel.ISupportInitialize)(this.progressBarAdv1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        private void groupBox1_Enter(object sender, System.EventArgs e)
        {
        
        }
    }
}
