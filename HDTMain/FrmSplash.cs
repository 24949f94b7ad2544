using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace LANLETRA.HDT.HDTMain
{
    /// <summary>
    /// Splash window shown on its own thread while the probe and the target platform are opened
    /// at start.
    /// </summary>
    public class FrmSplash : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lbTitle;
        private System.Windows.Forms.Label lbStatus;

        /// <summary>
        /// Only one splash form exists at a time; CloseForm clears both fields so
        /// ShowSplashScreen can start a new one.
        /// </summary>
        static private FrmSplash ms_frmSplash = null;
        static private Thread ms_oThread = null;
        static private ManualResetEvent ms_shown = new ManualResetEvent(false);

        public FrmSplash()
        {
            InitializeComponent();
        }

        #region Show and Hide Screen Functions

        static public void ShowSplashScreen()
        {
            if (ms_oThread != null)
            {
                //form is already loaded
                return;
            }
            // The form runs its own message loop on a separate thread so it keeps painting while
            // the caller opens the probe; the caller waits until the form is up so CloseForm can
            // always reach it.
            ms_shown.Reset();
            ms_oThread = new Thread(new ThreadStart(FrmSplash.ShowForm));
            ms_oThread.IsBackground = true;
            ms_oThread.SetApartmentState(ApartmentState.STA);
            ms_oThread.Start();
            ms_shown.WaitOne(5000, false);
        }

        static private void ShowForm()
        {
            ms_frmSplash = new FrmSplash();
            ms_frmSplash.Load += delegate { ms_shown.Set(); };
            Application.Run(ms_frmSplash);
        }

        static public void CloseForm()
        {
            FrmSplash form = ms_frmSplash;
            if (form != null && form.IsHandleCreated)
            {
                // Closed on its own thread, which ends that thread's message loop.
                form.Invoke(new MethodInvoker(form.Close));
            }
            else if (ms_oThread != null)
            {
                ms_oThread.Abort();
            }
            ms_oThread = null;
            ms_frmSplash = null;
        }

        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbTitle = new System.Windows.Forms.Label();
            this.lbStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lbTitle
            // 
            this.lbTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold);
            this.lbTitle.Location = new System.Drawing.Point(12, 20);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(296, 28);
            this.lbTitle.TabIndex = 0;
            this.lbTitle.Text = "LANLETRA HDT-7Gen";
            this.lbTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lbStatus
            // 
            this.lbStatus.Location = new System.Drawing.Point(12, 60);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(296, 20);
            this.lbStatus.TabIndex = 1;
            this.lbStatus.Text = "Connecting to the target...";
            this.lbStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // FrmSplash
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(320, 100);
            this.Controls.Add(this.lbTitle);
            this.Controls.Add(this.lbStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.ControlBox = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmSplash";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "HDT";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
        #endregion
    }
}
