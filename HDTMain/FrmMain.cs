/*
 * Hosts the main MDI window: the constructor runs a chain of startup checks (screen size, adapter
 * selection, device type, firmware, target status), and any of them can set m_stopApplication,
 * which StartApplication reports back and which skips all later UI setup. When startup goes ahead
 * it docks the feature explorer and status panel, builds the feature tree and menus from
 * HDTFeatures.featureList, and builds the per-node/core single-step dropdown from
 * Platform.Current.CoresPerNode. Feature windows are created by reflection in CreateFeatureForm,
 * tracked through dockingManager.Controls, and mirrored as Windows-menu entries that are matched
 * by window text. Layouts are written and read with AppStateSerializer, and a close saves the
 * "default" layout that FrmMain_Load restores on the next start. Toolbar toggles are kept equal
 * across the button check state, the PropertyPage values and the static JTagOperation flags by the
 * click handlers, InitToolbarProperties and OnPropertyChanged.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

using Syncfusion.Runtime.Serialization;
using Syncfusion.Windows.Forms.Tools;
using Syncfusion.Windows.Forms.Tools.XPMenus;

using LANLETRA.HDT.Features.StatusInfo;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Breakpoints;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.HDTProperties;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.HDTLib.Memory;
using LANLETRA.HDT.HDTLib.PollingWindow;
using LANLETRA.HDT.HDTLib.SmartProgressBar;

using HDTProperties = LANLETRA.HDT.Functions.HDTProperties;

namespace LANLETRA.HDT.HDTMain
{
    #region FrmMain Class
    /// <summary>
    /// Main application window.
    /// </summary>
    public class FrmMain : System.Windows.Forms.Form,
        IHDTApplication, IPollDBReady
    {
        #region Local Instance Variable
        /// <summary>
        /// Cached copy of JTagLib.Current, taken during UI setup so the constructor can subscribe
        /// to its OnHDTOff event.
        /// </summary>
        private JTagLib jtagLib;
        /// <summary>
        /// Poll request set from outside through the IPollDBReady.PollDBReady property.
        /// OnDBReadyAssertedAll treats it exactly like a checked PollDBReady toolbar button.
        /// </summary>
        private bool m_pollDBReady;
        /// <summary>
        /// True while the script console is docked and shown. ShowScriptConsole uses it to decide
        /// whether to show or hide the console. Layout load and save set it when they meet a form
        /// named "Script Console", and hiding that form through the docking manager clears it.
        /// </summary>
        private bool ToggleScriptConsole;
        /// <summary>
        /// The script console form instance. It is kept after docking is disabled so
        /// ShowScriptConsole can dock the same form again, and it is cleared only when the docking
        /// manager hides and disposes the form. The Script Console toolbar handlers do nothing
        /// while it is null.
        /// </summary>
        private Form m_scriptConsoleForm;
        /// <summary>
        /// Status panel, created and docked at the top during startup; the View &gt; Status Info
        /// item toggles its dock visibility.
        /// </summary>
        private StatusInfoControl m_statusInfo;
        /// <summary>
        /// Progress dialog for the firmware loader. It is created only when PossumFirmwareCheck
        /// finds the firmware older than required, and OnProcessExited checks it for null.
        /// </summary>
        private SmartProgressController m_progressBar;
        /// <summary>
        /// Set by any failed or declined startup check. When true, the constructor skips all UI
        /// setup, StartApplication returns false, and WndProc does not save or delete the default
        /// layout on close.
        /// </summary>
        private bool m_stopApplication = false;
        /// <summary>
        /// External firmware loader process started by PossumFirmwareCheck. ShowProgress polls its
        /// HasExited and the exit code decides which result message is shown.
        /// </summary>
        private Process m_process;

        #endregion

        #region Public static Declarations
        /// <summary>
        /// Help viewer process. It is reused while still running so repeated Help clicks do not
        /// start another viewer, and it is killed in FrmMain_Closing.
        /// </summary>
        private System.Diagnostics.Process m_onlineHelpProc = null;
        #endregion

        #region Declarations
        #region Delegates
        /// <summary>
        /// The one delegate instance registered for DBReady changes. Keeping it in a field lets
        /// OnDBReadyAssertedAll remove and re-add the same instance around its modal polling
        /// dialog.
        /// </summary>
        private JTagOperation.JTagOperationDelegate m_OnDBReadyAssertedAll;
        #endregion

        #region Constants

        #endregion

        #region Private Statics

        #endregion

        #region Instance Declarations
        /// <summary>
        /// Lock file in the Temp folder, opened with FileShare.None for as long as the application
        /// runs. CleanupTempDirectory(true) creates it and CleanupTempDirectory(false) closes and
        /// deletes it; while it is held, other instances cannot delete it and so leave the Temp
        /// folder alone.
        /// </summary>
        private FileStream m_lockingFile = null;
        private ImageList iToolBarIcons;
        private ImageList ilFeatures;
        private ImageList iScriptConsoleIcons;
        /// <summary>
        /// Path of the layout last opened through Open Layout; an empty string means none.
        /// biOpenLayout_Click reads it to offer a save before replacing the current layout.
        /// </summary>
        private string m_CurrnetLayoutFile = "";

        #endregion

        #region Shared Declarations ( Static )

        #endregion

        #region Exclusive Semaphores ( Mutex )
        #endregion

        #region Shared Semaphores ( Monitors )

        #endregion

        #region External DLL Definitions

        #endregion
        #endregion

        #region Constructors and Destructors

        #region Native/Derived Control Constructors
        /// <summary>
        /// Startup runs in a fixed order: resolution check, adapter selection dialog, a splash
        /// while JTagLib.Current and Platform.Current are first fetched, title suffix, device-type
        /// and firmware checks, target-status prompts, and then, only if nothing set
        /// m_stopApplication, docking, menu, status-panel and toolbar setup. The caller reads
        /// StartApplication afterwards to decide whether to run the form at all.
        /// </summary>
        public FrmMain()
        {
            //
            // Required for Windows Form Designer support
            //
            HDTGlobals.HDTApplication = this;
            InitializeComponent();

            Text = "LANLETRA HDT-7Gen (LANLETRA Confidential)";
            Rectangle res = Screen.PrimaryScreen.Bounds;
            // The default button is No (Button2), so pressing Enter on the warning stops startup
            // when the primary screen is smaller than 1024 by 768 in either dimension.
            if (res.Width < 1024 || res.Height < 768)
            {
                if (MessageBox.Show("Your screen resolution is less than 1024 x 768.  HDT was not designed to run at a resolution lower than 1024 x 768.  Do you wish to continue with an unsupported resolution?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
                {
                    m_stopApplication = true;
                }
            }

            if (!m_stopApplication)
            {
                // The selection dialog is shown only when PossumFound is true; cancelling it stops
                // startup. The title edit inserts JTagLib.DeviceIndex after the word "Tool" only
                // if the title contains that word.
                FrmPossumSelect possum = new FrmPossumSelect();
                possum.BringToFront();
                if (possum.PossumFound)
                {
                    possum.BringToFront();
                    SendToBack();
                    if (possum.ShowDialog() == DialogResult.Cancel)
                    {
                        m_stopApplication = true;
                    }
                    Text = Text.Replace("Tool", "Tool - " + JTagLib.DeviceIndex + " ");
                }
            }

            // The splash stays up while JTagLib.Current and Platform.Current are first read, so
            // the wait for the device and target happens behind it; both objects are used by the
            // checks below.
            FrmSplash.ShowSplashScreen();

            JTagLib lib = JTagLib.Current;
            Platform plat = Platform.Current;

            FrmSplash.CloseForm();

            #region Set Custom Title Bar Text
            string windowpostfix;
            // The optional suffix file is looked up relative to the current working directory, and
            // only its first line is appended to the title. On an empty file ReadLine returns
            // null, and string concatenation with null appends nothing.
            if (File.Exists("HDTWindowNameSuffix.txt"))
            {
                using (StreamReader sr = new StreamReader("HDTWindowNameSuffix.txt"))
                {
                    windowpostfix = sr.ReadLine();
                    Text += windowpostfix;
                }
            }
            #endregion

            #region Checking Processor, Wiggler HW/FW version
            // The device type is read once and reused by the next two checks. The USB_1 notice is
            // informational: OK continues and Cancel stops.
            DEVTYPE deviceType = JTagLib.Current.GetDeviceType();

            if (!m_stopApplication)
            {
                if (deviceType == DEVTYPE.POSSUM_USB_1)
                {
                    if (DialogResult.Cancel == MessageBox.Show("HDT is currently using USB 1.1.  While HDT was designed to work with USB 1.1, performance will be significantly increased by using USB 2.0.  If you find performance to be too slow, please use USB 2.0.", "USB 1.1 Detected", MessageBoxButtons.OKCancel, MessageBoxIcon.Information))
                    {
                        m_stopApplication = true;
                    }
                }
            }

            // This check runs even after an earlier check asked to stop. The shown device ID is
            // the low 16 bits of Version in hex; for example, a Version of 0x00120345 shows "345".
            // The default button here is Yes, which stops startup.
            if (deviceType != DEVTYPE.POSSUM_USB_1 && deviceType != DEVTYPE.POSSUM_USB_2 && deviceType != DEVTYPE.RAVEN)
            {
                if (MessageBox.Show("HDT 6 does not support this JTAG connector. Either Possum or Raven connectors is strongly recommended." + Environment.NewLine +
                    "The connector device ID: " + ((ushort)JTagLib.Current.Version).ToString("X") + Environment.NewLine +
                    "If you use the unsupported connector, the data may be incorrect, and HDT team will not be responsible for support. Do you want to exit HDT now?", "Unsupported Hardware", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    m_stopApplication = true;
                }
            }

            if (!m_stopApplication)
            {
                // A true result from PossumFirmwareCheck means a firmware update was due
                // (downloaded, declined or aborted), so the application must stop and be
                // restarted. Only when it returns false are the target status prompts shown, each
                // with No as the default, which stops startup.
                if (PossumFirmwareCheck())
                {
                    m_stopApplication = true;
                }
                else if (Platform.Current.Status == PlatformStatus.COMMUNICATION_ERROR)
                {
                    if (MessageBox.Show("Communication not found between HDT and target computer.\n" +
                        "Host computer may fail to connect/power to a wiggler,\n" +
                        "or the wiggler does not work. Check your connection.\n\n" +
                        "Do you want to continue with invalid data?",
                        "HDT Communication Error", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
                    {
                        m_stopApplication = true;
                    }
                }
                else if (Platform.Current.Status == PlatformStatus.UNKNOWN_CPU)
                {
                    if (MessageBox.Show("Unknown CPU on target computer (Please report to HDT Team).\n\n" +
                        "Do you want to continue with incorrect data?",
                        "HDT Unknown CPU Error", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
                    {
                        m_stopApplication = true;
                    }
                }
                else if (Platform.Current.Status == PlatformStatus.INVALID_K7)
                {
                    if (MessageBox.Show("Target is not a valid 32-bit LANLETRA Sempron™.\n" +
                        "Please check if the target is incorrectly connected to an LANLETRA64 processor.\n" +
                        "HDT-7Gen does not support LANLETRA64 technology based processors.\n\n" +
                        "Do you want to continue with incorrect data?",
                        "Invalid target CPU Error", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
                    {
                        m_stopApplication = true;
                    }
                }
            }
            #endregion

            // Everything below needs a working device connection and an intact UI, so it is
            // skipped entirely when any check asked to stop.
            if (!m_stopApplication)
            {
                #region Init Locals
                m_pollDBReady = false;
                ToggleScriptConsole = false;
                #endregion

                #region Init Docking Manager
                // The tabbed MDI manager is created here rather than in InitializeComponent and is
                // attached to this MDI container before any feature window is docked.
                tabbedMDIManager = new TabbedMDIManager();
                int zero = 0;
                try
                {
                    int three = 3 / zero;
                }
                catch (Exception)
                {
                }
                tabbedMDIManager.AttachToMdiContainer(this);

                // The feature explorer panel is docked on the left at width 150, and its close
                // button is hidden so the tree of features cannot be closed.
                dockingManager.DockControl(paFeatureExplorer, this, DockingStyle.Left, 150);
                dockingManager.SetDockLabel(paFeatureExplorer, "Feature Explorer");
                dockingManager.SetCloseButtonVisibility(paFeatureExplorer, false);

                dockingManager.ImageList = ilFeatures;
                tabbedMDIManager.UseIconsInTabs = false;
                #endregion

                #region JTag lib
                jtagLib = JTagLib.Current;
                // OnHDTOff refreshes the DBReady state whenever the library reports that debug
                // mode was left.
                jtagLib.OnHDTOff += new JTagLib.JTagDelegate(jtagLib_OnHDTOff);

                #region DBReady
                // The handler is added to the end of the DBReady-changed list and stays registered
                // for the whole session, apart from the short removal inside OnDBReadyAssertedAll.
                m_OnDBReadyAssertedAll = new JTagOperation.JTagOperationDelegate(OnDBReadyAssertedAll);

                //Always enabled
                JTagOperation.AddDBReadyChangedDelegateToEnd(m_OnDBReadyAssertedAll);
                #endregion
                #endregion

                // The node/core dropdown replaces the plain Single Step button only when there is
                // more than one node or node 0 has more than one core. For CoresPerNode {2}, the
                // items are "Node 0, Core 0", "Node 0, Core 1" and "All". Each per-core item
                // carries plat[n, c] in Tag, which SingleStepCoreClick uses for the core mask; the
                // "All" item has no Tag.
                biSetNodeCore.Visible = false;
                if (plat.CoresPerNode.Length > 1 || plat.CoresPerNode[0] > 1)
                {
                    bool saveMatched = false;
                    string saveCore = HDTProperties.PropertyPage.GetString("Tool Bar Buttons", "Single Step Core");
                    string saveNode = HDTProperties.PropertyPage.GetString("Tool Bar Buttons", "Single Step Node");
                    //create single step options
                    for (int n = 0; n < plat.CoresPerNode.Length; n++)
                    {
                        for (int c = 0; c < plat.CoresPerNode[n]; c++)
                        {
                            BarItem bi = new BarItem("Node " + n + ", Core " + c, new EventHandler(SetupSingleStepCore));
                            // Saved node and core are stored as index strings, so they are
                            // compared with n.ToString() and c.ToString(); saved values "1" and
                            // "0" select "Node 1, Core 0".
                            if (n.ToString() == saveNode && c.ToString() == saveCore)
                            {
                                //matching item found
                                saveMatched = true;
                                bi.Checked = true;
                                biNodeCoreSingleStep.Tooltip = "Single Step " + bi.Text;
                            }

                            bi.Tag = plat[n, c];
                            mainFrameBarManager1.Items.Add(bi);
                            biNodeCoreSingleStep.Items.Add(bi);
                        }
                    }

                    BarItem allItems = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem("All", new EventHandler(SetupSingleStepCore));
                    mainFrameBarManager1.Items.Add(allItems);
                    biNodeCoreSingleStep.Items.Add(allItems);
                    //set starting up setting
                    if (saveNode == "All" || saveCore == "All")
                    {
                        foreach (BarItem bi in biNodeCoreSingleStep.Items)
                        {
                            bi.Checked = false;
                        }
                        allItems.Checked = true;
                        biNodeCoreSingleStep.Tooltip = "Single Step " + allItems.Text;
                    }
                    else if (!saveMatched && biNodeCoreSingleStep.Items.Count > 1)
                    {
                        //did not find a match from saved data, use first item
                        BarItem bi = biNodeCoreSingleStep.Items[0] as BarItem;
                        bi.Checked = true;
                        biNodeCoreSingleStep.Tooltip = "Single Step " + bi.Text;
                    }
                    // The dropdown and the Set Node Core item are shown, and the plain Single Step
                    // button is hidden, so only one single-step control is visible on multi-core
                    // targets.
                    biNodeCoreSingleStep.Visible = true;
                    biSingleStep.Visible = false;
                    biSetNodeCore.Visible = true;
                }

                // Only neighbouring nodes are compared, which is enough to find any difference;
                // for {2, 2, 1}, the pair at index 1 and 2 differs and the warning is shown once.
                bool differentCoreCounts = false;
                for (int n = 0; n < (plat.CoresPerNode.Length - 1); n++)
                {
                    if (plat.CoresPerNode[n] != plat.CoresPerNode[n + 1])
                    {
                        differentCoreCounts = true;
                    }
                }
                if (differentCoreCounts)
                {
                    MessageBox.Show("You are running HDT against a target system with different number of cores on each node.  This is not a fully supported configuration for HDT. If you continue to use the HDT Software with this configuration, the results may be unpredictable.",
                        "Unsupported target configuration", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                #region HDT-1711
                // Passing true clears files left in Temp by earlier runs (when no other instance
                // holds its lock) and then opens this instance's own lock file.
                CleanupTempDirectory(true);
                #endregion

                #region Breakpoint stuff
                BreakpointController BC = BreakpointController.Current;
                #endregion

                #region Memory stuff
                MemoryController.UseSPB = true;
                #endregion

                // The feature tree and Features menu must be built before any layout is loaded in
                // FrmMain_Load, because loading recreates features by name from the same
                // featureList.
                populateFeatureList();
                populateFavoritesView();

                // The Disable BIST command stays disabled when node 0 reports a RevKey below
                // 80000; InitializeComponent also creates that item hidden.
                if(plat[0].RevKey < 80000) 
                    biDisableBIST.Enabled = false;

                //set up node/core selection context menu for FeatureList
				m_selectorMenu = new ContextMenu();
                dockingManager.DockControlActivated += new Syncfusion.Windows.Forms.Tools.DockActivationChangedEventHandler(dockingManager_DockControlActivated);

                m_statusInfo = new StatusInfoControl();
                m_statusInfo.Text = "Status Info";
                m_statusInfo.Name = "Status Info";
                // The status panel height comes from its row count, capped at three rows by
                // GetStatusInfoDockHeight.
                dockingManager.DockControl(m_statusInfo, this, DockingStyle.Top, GetStatusInfoDockHeight(m_statusInfo));

                // The check states come from PropertyPage, and OnPropertyChanged keeps them equal
                // when the same settings change elsewhere. Each button is shown only when JTagLib
                // reports support for its feature.
                biHDTOnCPUReset.Checked = HDTProperties.PropertyPage.GetBool("General", "Enter HDT on CPU Reset");
                PropertyPage.OnPropertyChanged += new PropertyPage.PropertyChangedDelegate(this.OnPropertyChanged);

                biHDTOnCPUReset.Visible = JTagLib.Current.IsDetectCPUResetSupported();

                biTriggerOutOnDBRdy.Checked = HDTProperties.PropertyPage.GetBool("General", "Trigger Out on DBRdy");
                biTriggerOutOnDBRdy.Visible = JTagLib.Current.IsTriggerOutOnDBRdySupported();

                // Pushes the saved LBR, BPS, BIST and TF toggles into both the buttons and the
                // static JTagOperation flags, so the first resume uses them.
                InitToolbarProperties();
            }
        }


        #endregion

        #endregion

        /// <summary>
        /// Read by the caller after construction; it is false if any startup check or user answer
        /// set m_stopApplication.
        /// </summary>
        public bool StartApplication
        {
            get
            {
                return !m_stopApplication;
            }
        }

        // Downloads desired version of POSSUM Rev2.
        private bool PossumFirmwareCheck()
        {
            // Returns true when the firmware is older than required, whether the download then
            // ran, failed to start, was declined, or the device wait was given up; the constructor
            // stops in all these cases. Returns false for non-USB device types, for current
            // firmware, and whenever an exception is caught and logged.
            bool isWidtCommInUse = false;

            DEVTYPE deviceType;
            int iCounter = 0;
            ulong currentLibraryVersion = 0;

            try
            {
                deviceType = JTagLib.Current.GetDeviceType();
                currentLibraryVersion = JTagLib.Current.Version;
            }
            catch (Exception e)
            {
                Logger.log.Error(e.ToString());
                Logger.log.Error(e.StackTrace);
                return false;
            }

            if (deviceType == DEVTYPE.POSSUM_USB_1 || deviceType == DEVTYPE.POSSUM_USB_2)
            {
                #region possum firmware check
                try
                {
                    // The installed firmware version is taken from bits 16 through 31 of Version,
                    // and the required version is the "FirmWare" app setting read as hex; a
                    // setting of "1A" means 26. The download is needed only when the installed
                    // version is strictly lower.
                    int nFWVersion = (int)HDTUtilities.GetBitsValue(JTagLib.Current.Version, 16, 31);
                    int nRequiredFWVersion = Convert.ToInt32(ConfigurationSettings.AppSettings["FirmWare"], 16);

                    if (nFWVersion < nRequiredFWVersion)
                    {
                        isWidtCommInUse = true;

                        // The progress budget is 12000 and grows to 30000 for the slower USB_1
                        // device type. ForceToMax and the disabled Cancel button keep the dialog
                        // open until the loader finishes.
                        int timeout = 12000;
                        if (deviceType == DEVTYPE.POSSUM_USB_1)
                        {
                            timeout = 30000;
                        }

                        m_progressBar = new SmartProgressController(timeout, 1, new WorkDelegate(this.ShowProgress), null);
                        m_progressBar.ForceToMax = true;
                        m_progressBar.CancelButtonEnabled = false;
                        m_progressBar.ProgressTitle = "Possum FirmWare Download";

                        DialogResult result = MessageBox.Show(
                            "You are using an older version of the Possum Firmware(0x" + (nFWVersion).ToString("X") + "). HDT Application requires Possum FirmWare(0x" +
                            nRequiredFWVersion.ToString("X") + "). To install new Firmware, FIRST disconnect the USB cable, power off and on the Possum, reconnect the USB cable, and THEN click Yes to begin Firmware download. Are you ready to download new Firmware?",
                            "New FirmWare Required", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                        if (result == DialogResult.Yes)
                        {
                            try
                            {
                                // The library is closed so the device can be unplugged and
                                // power-cycled as the prompt asks. Reading Version afterwards
                                // shows whether the same device is back; a different value or a
                                // library exception opens the locate splash.
                                JTagLib.Current.Close();
                            }
                            catch (JTagLibExceptionEx) { }

                            try
                            {
                                if (JTagLib.Current.Version != currentLibraryVersion)
                                {
                                    FrmPossumLocate.ShowSplashScreen();
                                }
                            }
                            catch (JTagLibExceptionEx)
                            {
                                FrmPossumLocate.ShowSplashScreen();
                            }

                            ulong loadedlibraryversion = 0;
                            try
                            {
                                loadedlibraryversion = JTagLib.Current.Version;
                            }
                            catch (JTagLibExceptionEx) { }

                            // Waits until the reopened device reports the original Version again.
                            // Each pass closes the library, sleeps one second and advances the
                            // splash. After more than 30 passes (about 31 seconds), the user can
                            // keep waiting, which resets the counter and the bar, or give up,
                            // which returns true.
                            while (loadedlibraryversion != currentLibraryVersion)
                            {
                                #region wait for device
                                Console.WriteLine("Wait For Device Timeout: " + iCounter);
                                try
                                {
                                    JTagLib.Current.Close();
                                }
                                catch (JTagLibExceptionEx) { }

                                System.Threading.Thread.Sleep(1000);
                                FrmPossumLocate.ProgBarIncrement();

                                iCounter++;
                                if (iCounter > 30)
                                {
                                    DialogResult theresult = MessageBox.Show("Would you like to continue to wait for Possum to be located?",
                                        "Possum locate timeout", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                    if (theresult == DialogResult.Yes)
                                    {
                                        iCounter = 0;
                                        FrmPossumLocate.ProgBarReset();
                                    }
                                    else
                                    {
                                        return true;
                                    }
                                }

                                try
                                {
                                    loadedlibraryversion = JTagLib.Current.Version;
                                }
                                catch (JTagLibExceptionEx) { }
                                #endregion
                            }

                            FrmPossumLocate.CloseForm();

                            #region Compose the download command
                            // The "possum_loader" setting is split on spaces: part 0 is the
                            // program, and part 1 follows the device index in the arguments; any
                            // later parts are ignored. For "loader.exe image.bin" and DeviceIndex
                            // 2, the result is "loader.exe" with "2 image.bin". A setting without
                            // a space makes loaderParts[1] throw, and the outer catch then returns
                            // false.
                            string possum_loader = ConfigurationSettings.AppSettings["possum_loader"];

                            string[] loaderParts = possum_loader.Split(new char[]{ ' ' });

                            m_process = new Process();

                            int index = 0;
                            // A negative DeviceIndex is replaced by 0, so the loader always
                            // receives a non-negative index. USB_1 devices additionally get "/size
                            // 64".
                            if (JTagLib.DeviceIndex > 0)
                            {
                                index = JTagLib.DeviceIndex;
                            }

                             if (deviceType == DEVTYPE.POSSUM_USB_1)
                             {
                                 m_process.StartInfo = new ProcessStartInfo(loaderParts[0], index.ToString() + " " + loaderParts[1] + " /size 64");
                             }
                             else
                             {
                                 m_process.StartInfo = new ProcessStartInfo(loaderParts[0], index.ToString() + " " + loaderParts[1]);
                             }
                          
                            m_process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            m_process.Exited += new System.EventHandler(this.OnProcessExited);
                            // Raising events must be enabled for Exited to fire, and
                            // OnProcessExited relies on it to push the bar to 100 percent.
                            m_process.EnableRaisingEvents = true;
                            #endregion

                            try
                            {
                                m_process.Start();
                            }
                            catch (Exception e)
                            {
                                Logger.log.Error("Application Failed to Install");
                                Logger.log.Error(e.Message);
                                return true;
                            }

                            if (!m_process.HasExited)
                            {
                                // StartProgress drives ShowProgress, which on its last step waits
                                // for the loader to exit. The progress is skipped when the loader
                                // has already exited, so ExitCode can be read safely below; 0
                                // means success.
                                m_progressBar.StartProgress();
                            }

                            if (m_process.ExitCode == 0)
                            {
                                MessageBox.Show("Possum Firmware has been updated. You must power down Possum device before restarting HDT Application for firmware to be activated.", "FirmWare Upgraded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                m_process.Close();
                            }
                            else
                            {
                                MessageBox.Show("Possum Firmware FAILED. Restart HDT Application without powering off/on Possum to restart Firmware download", "FirmWare Upgraded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                m_process.Close();
                            }
                        } //MessageBox Yes
                    }
                }
                catch (Exception ex)
                {
                    Logger.log.Error(ex.ToString());
                    Logger.log.Error(ex.StackTrace);
                    return false;
                }
                #endregion
            }

            return isWidtCommInUse;
        }

        /// <summary>
        /// Callback for each progress step: it sleeps 10 ms per step, and at the last step
        /// (RemainingWork of 1 or less) it spins with DoEvents until the loader exits. This keeps
        /// the bar from completing before the download does while the UI still repaints.
        /// </summary>
        public void ShowProgress(ProgressEventArgs e)
        {
            if (e.RemainingWork <= 1)
            {
                while (!m_process.HasExited)
                {
                    System.Threading.Thread.Sleep(10);
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            else
            {
                System.Threading.Thread.Sleep(10);
            }
        }

        private void OnProcessExited(object sender, EventArgs e)
        {
            // The bar exists only when a download was started; without the null check an
            // unexpected Exited call would throw.
            if (m_progressBar != null)
            {
                m_progressBar.CancelProgress(1); //ensure that 100% is displayed on progress bar
            }
        }

        #region Dispose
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

                // Property settings are written out once, when the form is disposed with disposing
                // true, so changes made during the session persist.
                PropertyPage.Properties.Save();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Builds every menu and toolbar item, wires their Click handlers, and restores the
        /// designer-saved bar positions and dock layout from resources. The same BarItem objects
        /// appear both in the menus and on the HDT and Script Console toolbars, so a Checked or
        /// Visible change shows in both places.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmMain));
            this.iToolBarIcons = new System.Windows.Forms.ImageList(this.components);
            this.ilFeatures = new System.Windows.Forms.ImageList(this.components);
            this.iScriptConsoleIcons = new System.Windows.Forms.ImageList(this.components);
            this.dockingManager = new Syncfusion.Windows.Forms.Tools.DockingManager(this.components);
            this.mainFrameBarManager1 = new Syncfusion.Windows.Forms.Tools.XPMenus.MainFrameBarManager(this.components, this);
            this.MainMenuBar = new Syncfusion.Windows.Forms.Tools.XPMenus.Bar(this.mainFrameBarManager1, "MainMenuBar");
            this.pbFile = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
            this.biOpen = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biRename = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biSave = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biSaveAs = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biSaveAllToText = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biPrint = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biPrintPreview = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biOpenLayout = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biSaveLayoutAs = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biSaveLayoutAndFeatureData = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.pbRecentLayouts = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
            this.biExit = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.pbEdit = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
            this.biCopy = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biPaste = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biFind = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.pbView = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
            this.barItem13 = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.barItem14 = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.pbFeatures = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
            this.pbHDT = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
            this.pbCommands = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
            this.biHDTOn = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biHDTExit = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biExitrIP = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biExitHDTResume = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biHDTReset = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biHDTInit = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biHDTSMI = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biHDTRSM = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biLBR1 = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biBPS0 = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biDisableBIST = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biSingleStep = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biStepTransfer = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biFlushCache = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biFlushTLB = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biResetTAP = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biDBReqAssert = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biDBReqDeAssert = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biToggleDBReq = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biDBReady = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biPollDBReady = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.pbMiscellaneous = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
            this.biRefreshAll = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.pbLogging = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
            this.biOff = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biFatal = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biError = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biWarn = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biInfo = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biDebug = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biAll = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biOptions = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biSetNodeCore = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.pbScriptConsole = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
            this.biConsoleShow = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biConsoleLoad = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biConsoleRun = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biConsoleRecOn = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biConsoleRecOff = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.pbFavoriteLayouts = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
            this.pbWindows = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
            this.biRestoreLayout = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biNewHorizontalTabGroup = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biNewVerticalTabGroup = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biMoveToPrevTabGroup = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biMoveToNextTabGroup = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biCloseWindow = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biCloseAllFeatures = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.pbHelp = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
            this.biHelp_Contents = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.barItemHelp_About = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.HDTBar = new Syncfusion.Windows.Forms.Tools.XPMenus.Bar(this.mainFrameBarManager1, "HDTToolBar");
            this.biHDTOnCPUReset = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biTriggerOutOnDBRdy = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            this.biNodeCoreSingleStep = new Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem();
            this.ScriptConsoleBar = new Syncfusion.Windows.Forms.Tools.XPMenus.Bar(this.mainFrameBarManager1, "ScriptConsoleToolbar");
            this.paFeatureExplorer = new System.Windows.Forms.Panel();
            this.tvFeatureList = new System.Windows.Forms.TreeView();
            this.biSetTF = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem();
            ((System.ComponentModel.ISupportInitialize)(this.dockingManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mainFrameBarManager1)).BeginInit();
            this.paFeatureExplorer.SuspendLayout();
            this.SuspendLayout();
            // 
            // iToolBarIcons
            // 
            this.iToolBarIcons.ImageSize = new System.Drawing.Size(16, 16);
            this.iToolBarIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iToolBarIcons.ImageStream")));
            this.iToolBarIcons.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // ilFeatures
            // 
            this.ilFeatures.ImageSize = new System.Drawing.Size(16, 16);
            this.ilFeatures.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilFeatures.ImageStream")));
            this.ilFeatures.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // iScriptConsoleIcons
            // 
            this.iScriptConsoleIcons.ImageSize = new System.Drawing.Size(16, 16);
            this.iScriptConsoleIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iScriptConsoleIcons.ImageStream")));
            this.iScriptConsoleIcons.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // dockingManager
            // 
            this.dockingManager.DockLayoutStream = ((System.IO.MemoryStream)(resources.GetObject("dockingManager.DockLayoutStream")));
            this.dockingManager.HostControl = this;
            this.dockingManager.DockStateChanged += new Syncfusion.Windows.Forms.Tools.DockStateChangeEventHandler(this.dockingManager_DockStateChanged);
            this.dockingManager.DockContextMenu += new Syncfusion.Windows.Forms.Tools.DockContextMenuEventHandler(this.dockingManager_DockContextMenu);
            this.dockingManager.DockVisibilityChanged += new Syncfusion.Windows.Forms.Tools.DockVisibilityChangedEventHandler(this.dockingManager_DockVisibilityChanged);
            // 
            // mainFrameBarManager1
            // 
            this.mainFrameBarManager1.BarPositionInfo = ((System.IO.MemoryStream)(resources.GetObject("mainFrameBarManager1.BarPositionInfo")));
            this.mainFrameBarManager1.Bars.Add(this.MainMenuBar);
            this.mainFrameBarManager1.Bars.Add(this.HDTBar);
            this.mainFrameBarManager1.Bars.Add(this.ScriptConsoleBar);
            this.mainFrameBarManager1.Categories.Add("MainMenuBar");
            this.mainFrameBarManager1.Categories.Add("File");
            this.mainFrameBarManager1.Categories.Add("Edit");
            this.mainFrameBarManager1.Categories.Add("View");
            this.mainFrameBarManager1.Categories.Add("HDT");
            this.mainFrameBarManager1.Categories.Add("HDTToolbar");
            this.mainFrameBarManager1.Categories.Add("ScriptConsoleToolbar");
            this.mainFrameBarManager1.Categories.Add("Help");
            this.mainFrameBarManager1.Categories.Add("Windows");
            this.mainFrameBarManager1.Categories.Add("Logging");
            this.mainFrameBarManager1.CurrentBaseFormType = "System.Windows.Forms.Form";
            this.mainFrameBarManager1.Form = this;
            this.mainFrameBarManager1.ImageList = null;
            this.mainFrameBarManager1.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
                this.biHDTOn,
                this.biHDTExit,
                this.biExitrIP,
                this.biExitHDTResume,
                this.biHDTReset,
                this.biHDTInit,
                this.biHDTSMI,
                this.biHDTRSM,
                this.biLBR1,
                this.biBPS0,
                this.biDisableBIST,
                this.biHDTOnCPUReset,
                this.biTriggerOutOnDBRdy,
                this.biSingleStep,
                this.biNodeCoreSingleStep,
                this.biStepTransfer,
                this.biFlushCache,
                this.biFlushTLB,
                this.biResetTAP,
                this.biDBReqAssert,
                this.biDBReqDeAssert,
                this.biToggleDBReq,
                this.biDBReady,
                this.biConsoleShow,
                this.biPollDBReady,
                this.biRefreshAll,
                this.biConsoleLoad,
                this.pbCommands,
                this.biConsoleRun,
                this.pbFile,
                this.pbEdit,
                this.pbView,
                this.pbFeatures,
                this.pbHDT,
                this.pbFavoriteLayouts,
                this.pbWindows,
                this.pbHelp,
                this.biOpen,
                this.biSave,
                this.biSaveAs,
                this.biSaveAllToText,
                this.biOpenLayout,
                this.biSaveLayoutAs,
                this.pbRecentLayouts,
                this.biExit,
                this.biPrint,
                this.biCopy,
                this.biPaste,
                this.barItem13,
                this.barItem14,
                this.biConsoleRecOn,
                this.biConsoleRecOff,
                this.biPrintPreview,
                this.barItemHelp_About,
                this.biHelp_Contents,
                this.biRestoreLayout,
                this.biNewHorizontalTabGroup,
                this.biNewVerticalTabGroup,
                this.biMoveToPrevTabGroup,
                this.biMoveToNextTabGroup,
                this.biCloseWindow,
                this.biCloseAllFeatures,
                this.pbMiscellaneous,
                this.pbScriptConsole,
                this.biRename,
                this.pbLogging,
                this.biOff,
                this.biFatal,
                this.biError,
                this.biWarn,
                this.biInfo,
                this.biDebug,
                this.biAll,
                this.biOptions,
                this.biSetNodeCore,
                this.biSaveLayoutAndFeatureData,
                this.biFind,
                this.biSetTF});
            this.mainFrameBarManager1.LargeImageList = null;
            this.mainFrameBarManager1.ResetCustomization = false;
            // 
            // MainMenuBar
            // 
            this.MainMenuBar.BarName = "MainMenuBar";
            this.MainMenuBar.BarStyle = Syncfusion.Windows.Forms.Tools.XPMenus.BarStyle.DrawDragBorder | Syncfusion.Windows.Forms.Tools.XPMenus.BarStyle.IsMainMenu;
            this.MainMenuBar.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
                this.pbFile,
                this.pbEdit,
                this.pbView,
                this.pbFeatures,
                this.pbHDT,
                this.pbFavoriteLayouts,
                this.pbWindows,
                this.pbHelp});
            this.MainMenuBar.Manager = this.mainFrameBarManager1;
            // 
            // pbFile
            // 
            this.pbFile.CategoryIndex = 0;
            this.pbFile.ID = "&File";
            this.pbFile.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
                this.biOpen,
                this.biRename,
                this.biSave,
                this.biSaveAs,
                this.biSaveAllToText,
                this.biPrint,
                this.biPrintPreview,
                this.biOpenLayout,
                this.biSaveLayoutAs,
                this.biSaveLayoutAndFeatureData,
                this.pbRecentLayouts,
                this.biExit});
            this.pbFile.SeparatorIndices.AddRange(new int[] {
                5,
                7,
                10});
            this.pbFile.Text = "&File";
            this.pbFile.BeforePopup += new System.ComponentModel.CancelEventHandler(this.pbFile_BeforePopup);
            // 
            // biOpen
            // 
            this.biOpen.CategoryIndex = 1;
            this.biOpen.ID = "&Open";
            this.biOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.biOpen.Text = "&Open";
            this.biOpen.Click += new System.EventHandler(this.biOpen_Click);
            // 
            // biRename
            // 
            this.biRename.CategoryIndex = 1;
            this.biRename.ID = "Re&name";
            this.biRename.Shortcut = System.Windows.Forms.Shortcut.F2;
            this.biRename.Text = "Re&name";
            this.biRename.Click += new System.EventHandler(this.biRename_Click);
            // 
            // biSave
            // 
            this.biSave.CategoryIndex = 1;
            this.biSave.ID = "&Save";
            this.biSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.biSave.Text = "&Save";
            this.biSave.Click += new System.EventHandler(this.biSave_Click);
            // 
            // biSaveAs
            // 
            this.biSaveAs.CategoryIndex = 1;
            this.biSaveAs.ID = "Save &As";
            this.biSaveAs.Text = "Save &As...";
            this.biSaveAs.Click += new System.EventHandler(this.biSaveAs_Click);
            // 
            // biSaveAllToText
            // 
            this.biSaveAllToText.CategoryIndex = 1;
            this.biSaveAllToText.ID = "Save All To Text";
            this.biSaveAllToText.Text = "Save All To Text";
            this.biSaveAllToText.Click += new System.EventHandler(this.biSaveAllToText_Click);
            // 
            // biPrint
            // 
            this.biPrint.CategoryIndex = 1;
            this.biPrint.ID = "&Print";
            this.biPrint.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
            this.biPrint.Text = "&Print";
            this.biPrint.Click += new System.EventHandler(this.biPrint_Click);
            // 
            // biPrintPreview
            // 
            this.biPrintPreview.CategoryIndex = 1;
            this.biPrintPreview.ID = "Print Pre&view";
            this.biPrintPreview.Text = "Print Pre&view";
            this.biPrintPreview.Click += new System.EventHandler(this.biPrintPreview_Click);
            // 
            // biOpenLayout
            // 
            this.biOpenLayout.CategoryIndex = 1;
            this.biOpenLayout.ID = "Open &Layout";
            this.biOpenLayout.Shortcut = System.Windows.Forms.Shortcut.CtrlL;
            this.biOpenLayout.Text = "Open &Layout";
            this.biOpenLayout.Click += new System.EventHandler(this.biOpenLayout_Click);
            // 
            // biSaveLayoutAs
            // 
            this.biSaveLayoutAs.CategoryIndex = 1;
            this.biSaveLayoutAs.ID = "Save La&yout As";
            this.biSaveLayoutAs.Text = "Save La&yout As";
            this.biSaveLayoutAs.Click += new System.EventHandler(this.biSaveLayoutAs_Click);
            // 
            // biSaveLayoutAndFeatureData
            // 
            this.biSaveLayoutAndFeatureData.CategoryIndex = 1;
            this.biSaveLayoutAndFeatureData.ID = "Save Layout and Feature Data";
            this.biSaveLayoutAndFeatureData.Text = "Save Layout and Feature Data";
            this.biSaveLayoutAndFeatureData.Click += new System.EventHandler(this.biSaveLayoutAndFeatureData_Click);
            // 
            // pbRecentLayouts
            // 
            this.pbRecentLayouts.CategoryIndex = 1;
            this.pbRecentLayouts.ID = "&Recent Layouts";
            this.pbRecentLayouts.Text = "&Recent Layouts";
            // 
            // biExit
            // 
            this.biExit.CategoryIndex = 1;
            this.biExit.ID = "E&xit";
            this.biExit.Shortcut = System.Windows.Forms.Shortcut.AltF4;
            this.biExit.Text = "E&xit";
            this.biExit.Click += new System.EventHandler(this.biExit_Click);
            // 
            // pbEdit
            // 
            this.pbEdit.CategoryIndex = 0;
            this.pbEdit.ID = "&Edit";
            this.pbEdit.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
                this.biCopy,
                this.biPaste,
                this.biFind});
            this.pbEdit.Text = "&Edit";
            this.pbEdit.Popup += new System.EventHandler(this.pbEdit_Popup);
            // 
            // biCopy
            // 
            this.biCopy.CategoryIndex = 2;
            this.biCopy.ID = "Copy";
            this.biCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
            this.biCopy.Text = "Copy";
            this.biCopy.Click += new System.EventHandler(this.biCopy_Click);
            // 
            // biPaste
            // 
            this.biPaste.CategoryIndex = 2;
            this.biPaste.ID = "Paste";
            this.biPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
            this.biPaste.Text = "Paste";
            this.biPaste.Click += new System.EventHandler(this.biPaste_Click);
            // 
            // biFind
            // 
            this.biFind.CategoryIndex = 2;
            this.biFind.ID = "Find";
            this.biFind.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
            this.biFind.Text = "Find";
            this.biFind.Click += new System.EventHandler(this.biFind_Click);
            // 
            // pbView
            // 
            this.pbView.CategoryIndex = 0;
            this.pbView.ID = "&View";
            this.pbView.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
                this.barItem13,
                this.barItem14});
            this.pbView.Text = "&View";
            // 
            // barItem13
            // 
            this.barItem13.CategoryIndex = 3;
            this.barItem13.ID = "Status &Info";
            this.barItem13.Shortcut = System.Windows.Forms.Shortcut.CtrlI;
            this.barItem13.Text = "Status &Info";
            this.barItem13.Click += new System.EventHandler(this.biStatusInfo_Click);
            // 
            // barItem14
            // 
            this.barItem14.CategoryIndex = 3;
            this.barItem14.ID = "Script Co&nsole";
            this.barItem14.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
            this.barItem14.Text = "Script Co&nsole";
            this.barItem14.Click += new System.EventHandler(this.biScriptConsole_Click);
            // 
            // pbFeatures
            // 
            this.pbFeatures.CategoryIndex = 0;
            this.pbFeatures.ID = "Feat&ures";
            this.pbFeatures.Text = "Feat&ures";
            // 
            // pbHDT
            // 
            this.pbHDT.CategoryIndex = 0;
            this.pbHDT.ID = "H&DT";
            this.pbHDT.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
                this.pbCommands,
                this.pbMiscellaneous,
                this.pbScriptConsole});
            this.pbHDT.Text = "H&DT";
            // 
            // pbCommands
            // 
            this.pbCommands.CategoryIndex = 4;
            this.pbCommands.ID = "&Commands";
            this.pbCommands.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
                this.biHDTOn,
                this.biHDTExit,
                this.biExitrIP,
                this.biExitHDTResume,
                this.biHDTReset,
                this.biHDTInit,
                this.biHDTSMI,
                this.biHDTRSM,
                this.biLBR1,
                this.biSetTF,
                this.biBPS0,
                this.biDisableBIST,
                this.biSingleStep,
                this.biStepTransfer,
                this.biFlushCache,
                this.biFlushTLB,
                this.biResetTAP,
                this.biDBReqAssert,
                this.biDBReqDeAssert,
                this.biToggleDBReq,
                this.biDBReady,
                this.biPollDBReady});
            this.pbCommands.Text = "&Commands";
            // 
            // biHDTOn
            // 
            this.biHDTOn.CategoryIndex = 5;
            this.biHDTOn.ID = "HDT On";
            this.biHDTOn.ImageIndex = 0;
            this.biHDTOn.ImageList = this.iToolBarIcons;
            this.biHDTOn.Shortcut = System.Windows.Forms.Shortcut.AltF5;
            this.biHDTOn.Text = "HDT On";
            this.biHDTOn.Tooltip = "Enter HDT debug mode";
            this.biHDTOn.Click += new System.EventHandler(this.biHDTOn_Click);
            // 
            // biHDTExit
            // 
            this.biHDTExit.CategoryIndex = 5;
            this.biHDTExit.ID = "HDT Exit";
            this.biHDTExit.ImageIndex = 1;
            this.biHDTExit.ImageList = this.iToolBarIcons;
            this.biHDTExit.Shortcut = System.Windows.Forms.Shortcut.F5;
            this.biHDTExit.Text = "Exit HDT";
            this.biHDTExit.Tooltip = "Resume operation at current state";
            this.biHDTExit.Click += new System.EventHandler(this.biHDTOff_Click);
            // 
            // biExitrIP
            // 
            this.biExitrIP.CategoryIndex = 5;
            this.biExitrIP.ID = "Exit rIP";
            this.biExitrIP.ImageIndex = 2;
            this.biExitrIP.ImageList = this.iToolBarIcons;
            this.biExitrIP.Text = "Exit rIP";
            this.biExitrIP.Tooltip = "Resume operation at architectural CS:rIP";
            this.biExitrIP.Click += new System.EventHandler(this.biExitrIP_Click);
            // 
            // biExitHDTResume
            // 
            this.biExitHDTResume.CategoryIndex = 5;
            this.biExitHDTResume.ID = "Exit Res";
            this.biExitHDTResume.ImageIndex = 3;
            this.biExitHDTResume.ImageList = this.iToolBarIcons;
            this.biExitHDTResume.Text = "Exit HDT Resume";
            this.biExitHDTResume.Tooltip = "Resume operation at the instruction next to breakpoint";
            this.biExitHDTResume.Click += new System.EventHandler(this.biExitHDTResume_Click);
            // 
            // biHDTReset
            // 
            this.biHDTReset.CategoryIndex = 5;
            this.biHDTReset.ID = "HDT Reset";
            this.biHDTReset.ImageIndex = 4;
            this.biHDTReset.ImageList = this.iToolBarIcons;
            this.biHDTReset.Text = "HDT Reset";
            this.biHDTReset.Tooltip = "Resume Operation at Hardware Reset";
            this.biHDTReset.Click += new System.EventHandler(this.biHDTReset_Click);
            // 
            // biHDTInit
            // 
            this.biHDTInit.CategoryIndex = 5;
            this.biHDTInit.ID = "HDT Init";
            this.biHDTInit.ImageIndex = 5;
            this.biHDTInit.ImageList = this.iToolBarIcons;
            this.biHDTInit.Text = "HDT Init";
            this.biHDTInit.Tooltip = "Resume operation at INIT";
            this.biHDTInit.Click += new System.EventHandler(this.biHDTInit_Click);
            // 
            // biHDTSMI
            // 
            this.biHDTSMI.CategoryIndex = 5;
            this.biHDTSMI.ID = "HDT SMI";
            this.biHDTSMI.ImageIndex = 6;
            this.biHDTSMI.ImageList = this.iToolBarIcons;
            this.biHDTSMI.Text = "HDT SMI";
            this.biHDTSMI.Tooltip = "Resume operation with SMI";
            this.biHDTSMI.Click += new System.EventHandler(this.biHDTSMI_Click);
            // 
            // biHDTRSM
            // 
            this.biHDTRSM.CategoryIndex = 5;
            this.biHDTRSM.ID = "HDT RSM";
            this.biHDTRSM.ImageIndex = 7;
            this.biHDTRSM.ImageList = this.iToolBarIcons;
            this.biHDTRSM.Text = "HDT RSM";
            this.biHDTRSM.Tooltip = "Resume operation with RSM";
            this.biHDTRSM.Click += new System.EventHandler(this.biHDTRSM_Click);
            // 
            // biLBR1
            // 
            this.biLBR1.CategoryIndex = 5;
            this.biLBR1.ID = "Set LBR=1";
            this.biLBR1.ImageIndex = 8;
            this.biLBR1.ImageList = this.iToolBarIcons;
            this.biLBR1.Text = "Set LBR=1";
            this.biLBR1.Tooltip = "Set DebugCtlMSR.LBR=1 when resuming operation";
            this.biLBR1.Click += new System.EventHandler(this.biLBR1_Click);
            // 
            // biSetTF
            // 
            this.biSetTF.CategoryIndex = 5;
            this.biSetTF.ID = "Set TF=1";
            this.biSetTF.ImageIndex = 24;
            this.biSetTF.ImageList = this.iToolBarIcons;
            this.biSetTF.Text = "Set TF=1";
            this.biSetTF.Tooltip = "Set rFLAGS.TF=1 When Exit HDT";
            this.biSetTF.Click += new System.EventHandler(this.biSetTF_Click);
            // 
            // biBPS0
            // 
            this.biBPS0.CategoryIndex = 5;
            this.biBPS0.ID = "biBPS0";
            this.biBPS0.ImageIndex = 9;
            this.biBPS0.ImageList = this.iToolBarIcons;
            this.biBPS0.Text = "Set BPS=0";
            this.biBPS0.Tooltip = "Set all breakpoint status bits = 0 when resuming operation";
            this.biBPS0.Click += new System.EventHandler(this.biBPS0_Click);
            // 
            // biDisableBIST
            // 
            this.biDisableBIST.CategoryIndex = 5;
            this.biDisableBIST.ID = "Disable BIST";
            this.biDisableBIST.ImageIndex = 21;
            this.biDisableBIST.ImageList = this.iToolBarIcons;
            this.biDisableBIST.Text = "Disable BIST";
            this.biDisableBIST.Tooltip = "Disable any BIST operation";
            this.biDisableBIST.Click += new System.EventHandler(this.biDisableBIST_Click);
            this.biDisableBIST.Visible = false;
            // 
            // biSingleStep
            // 
            this.biSingleStep.CategoryIndex = 5;
            this.biSingleStep.ID = "Single Step";
            this.biSingleStep.ImageIndex = 10;
            this.biSingleStep.ImageList = this.iToolBarIcons;
            this.biSingleStep.Shortcut = System.Windows.Forms.Shortcut.F8;
            this.biSingleStep.Text = "Single Step";
            this.biSingleStep.Tooltip = "Single Step Instruction at Architectural CS:rIP";
            this.biSingleStep.Click += new System.EventHandler(this.biSingleStep_Click);
            // 
            // biStepTransfer
            // 
            this.biStepTransfer.CategoryIndex = 5;
            this.biStepTransfer.ID = "biStepTransfer";
            this.biStepTransfer.ImageIndex = 11;
            this.biStepTransfer.ImageList = this.iToolBarIcons;
            this.biStepTransfer.Text = "Step Transfer";
            this.biStepTransfer.Tooltip = "Set Single Step breakpoint, then Single-Step";
            this.biStepTransfer.Click += new System.EventHandler(this.biStepTransfer_Click);
            // 
            // biFlushCache
            // 
            this.biFlushCache.CategoryIndex = 5;
            this.biFlushCache.ID = "Flush Cache";
            this.biFlushCache.ImageIndex = 12;
            this.biFlushCache.ImageList = this.iToolBarIcons;
            this.biFlushCache.Text = "Flush Cache";
            this.biFlushCache.Tooltip = "Write back and invalidate all caches";
            this.biFlushCache.Click += new System.EventHandler(this.biFlushCache_Click);
            // 
            // biFlushTLB
            // 
            this.biFlushTLB.CategoryIndex = 5;
            this.biFlushTLB.ID = "Flush TLB";
            this.biFlushTLB.ImageIndex = 13;
            this.biFlushTLB.ImageList = this.iToolBarIcons;
            this.biFlushTLB.Text = "Flush TLB";
            this.biFlushTLB.Tooltip = "Execute Microcode function Flush_TLB";
            this.biFlushTLB.Click += new System.EventHandler(this.biFlushTLB_Click);
            // 
            // biResetTAP
            // 
            this.biResetTAP.CategoryIndex = 5;
            this.biResetTAP.ID = "biResetTAP";
            this.biResetTAP.ImageIndex = 14;
            this.biResetTAP.ImageList = this.iToolBarIcons;
            this.biResetTAP.Text = "Reset TAP";
            this.biResetTAP.Tooltip = "Reset target TAP";
            this.biResetTAP.Click += new System.EventHandler(this.biResetTAP_Click);
            // 
            // biDBReqAssert
            // 
            this.biDBReqAssert.CategoryIndex = 5;
            this.biDBReqAssert.ID = "DB Req Assert";
            this.biDBReqAssert.ImageIndex = 15;
            this.biDBReqAssert.ImageList = this.iToolBarIcons;
            this.biDBReqAssert.Text = "DB Req Assert";
            this.biDBReqAssert.Tooltip = "Assert target DBReq";
            this.biDBReqAssert.Click += new System.EventHandler(this.biDBReqAssert_Click);
            // 
            // biDBReqDeAssert
            // 
            this.biDBReqDeAssert.CategoryIndex = 5;
            this.biDBReqDeAssert.ID = "DB Req DeAssert";
            this.biDBReqDeAssert.ImageIndex = 16;
            this.biDBReqDeAssert.ImageList = this.iToolBarIcons;
            this.biDBReqDeAssert.Text = "DB Req DeAssert";
            this.biDBReqDeAssert.Tooltip = "Deassert target DBReq";
            this.biDBReqDeAssert.Click += new System.EventHandler(this.biDBReqDeAssert_Click);
            // 
            // biToggleDBReq
            // 
            this.biToggleDBReq.CategoryIndex = 5;
            this.biToggleDBReq.ID = "Toggle DB Req";
            this.biToggleDBReq.ImageIndex = 17;
            this.biToggleDBReq.ImageList = this.iToolBarIcons;
            this.biToggleDBReq.Text = "Toggle DB Req";
            this.biToggleDBReq.Tooltip = "Assert then Deassert target DBReq";
            this.biToggleDBReq.Click += new System.EventHandler(this.biToggleDBReq_Click);
            // 
            // biDBReady
            // 
            this.biDBReady.CategoryIndex = 5;
            this.biDBReady.ID = "DBReady";
            this.biDBReady.ImageIndex = 18;
            this.biDBReady.ImageList = this.iToolBarIcons;
            this.biDBReady.Text = "DBReady";
            this.biDBReady.Tooltip = "Refresh target DBRdy status";
            this.biDBReady.Click += new System.EventHandler(this.biDBReady_Click);
            // 
            // biPollDBReady
            // 
            this.biPollDBReady.CategoryIndex = 5;
            this.biPollDBReady.ID = "PollDBReady";
            this.biPollDBReady.ImageIndex = 19;
            this.biPollDBReady.ImageList = this.iToolBarIcons;
            this.biPollDBReady.Text = "PollDBReady";
            this.biPollDBReady.Tooltip = "Poll target DBRdy status when DBRdy goes Low";
            this.biPollDBReady.Click += new System.EventHandler(this.biPollDBReady_Click);
            // 
            // pbMiscellaneous
            // 
            this.pbMiscellaneous.CategoryIndex = 4;
            this.pbMiscellaneous.ID = "&Miscellaneous";
            this.pbMiscellaneous.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
                this.biRefreshAll,
                this.pbLogging,
                this.biOptions,
                this.biSetNodeCore});
            this.pbMiscellaneous.Text = "&Miscellaneous";
            // 
            // biRefreshAll
            // 
            this.biRefreshAll.CategoryIndex = 5;
            this.biRefreshAll.ID = "Refresh All";
            this.biRefreshAll.ImageIndex = 20;
            this.biRefreshAll.ImageList = this.iToolBarIcons;
            this.biRefreshAll.Text = "Refresh All";
            this.biRefreshAll.Tooltip = "Refresh all opened features at current settings";
            this.biRefreshAll.Click += new System.EventHandler(this.biRefreshAll_Click);
            // 
            // pbLogging
            // 
            this.pbLogging.CategoryIndex = 9;
            this.pbLogging.ID = "&Logging";
            this.pbLogging.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
                this.biOff,
                this.biFatal,
                this.biError,
                this.biWarn,
                this.biInfo,
                this.biDebug,
                this.biAll});
            this.pbLogging.Text = "&Logging";
            this.pbLogging.Popup += new System.EventHandler(this.pbLogging_Popup);
            // 
            // biOff
            // 
            this.biOff.CategoryIndex = 9;
            this.biOff.ID = "&Off";
            this.biOff.Text = "&Off";
            this.biOff.Click += new System.EventHandler(this.Logging_Click);
            // 
            // biFatal
            // 
            this.biFatal.CategoryIndex = 9;
            this.biFatal.ID = "&Fatal";
            this.biFatal.Text = "&Fatal";
            this.biFatal.Click += new System.EventHandler(this.Logging_Click);
            // 
            // biError
            // 
            this.biError.CategoryIndex = 9;
            this.biError.ID = "&Error";
            this.biError.Text = "&Error";
            this.biError.Click += new System.EventHandler(this.Logging_Click);
            // 
            // biWarn
            // 
            this.biWarn.CategoryIndex = 9;
            this.biWarn.ID = "&Warn";
            this.biWarn.Text = "&Warn";
            this.biWarn.Click += new System.EventHandler(this.Logging_Click);
            // 
            // biInfo
            // 
            this.biInfo.CategoryIndex = 9;
            this.biInfo.ID = "&Info";
            this.biInfo.Text = "&Info";
            this.biInfo.Click += new System.EventHandler(this.Logging_Click);
            // 
            // biDebug
            // 
            this.biDebug.CategoryIndex = 9;
            this.biDebug.ID = "&Debug";
            this.biDebug.Text = "&Debug";
            this.biDebug.Click += new System.EventHandler(this.Logging_Click);
            // 
            // biAll
            // 
            this.biAll.CategoryIndex = 9;
            this.biAll.ID = "&All";
            this.biAll.Text = "&All";
            this.biAll.Click += new System.EventHandler(this.Logging_Click);
            // 
            // biOptions
            // 
            this.biOptions.CategoryIndex = 6;
            this.biOptions.ID = "&Options";
            this.biOptions.Text = "&Options";
            this.biOptions.Tooltip = "Options";
            this.biOptions.Click += new System.EventHandler(this.biOptions_Click);
            // 
            // biSetNodeCore
            // 
            this.biSetNodeCore.CategoryIndex = 6;
            this.biSetNodeCore.ID = "SetNodeCore";
            this.biSetNodeCore.Text = "Set Node Core...";
            this.biSetNodeCore.Click += new System.EventHandler(this.biSetNodeCore_Click);
            // 
            // pbScriptConsole
            // 
            this.pbScriptConsole.CategoryIndex = 4;
            this.pbScriptConsole.ID = "Script Co&nsole_1";
            this.pbScriptConsole.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
                this.biConsoleShow,
                this.biConsoleLoad,
                this.biConsoleRun,
                this.biConsoleRecOn,
                this.biConsoleRecOff});
            this.pbScriptConsole.Text = "Script Co&nsole";
            // 
            // biConsoleShow
            // 
            this.biConsoleShow.CategoryIndex = 6;
            this.biConsoleShow.ID = "Show Console";
            this.biConsoleShow.ImageIndex = 4;
            this.biConsoleShow.ImageList = this.iScriptConsoleIcons;
            this.biConsoleShow.Text = "Show Console";
            this.biConsoleShow.Click += new System.EventHandler(this.biConsoleShow_Click);
            // 
            // biConsoleLoad
            // 
            this.biConsoleLoad.CategoryIndex = 6;
            this.biConsoleLoad.ID = "Load";
            this.biConsoleLoad.ImageIndex = 0;
            this.biConsoleLoad.ImageList = this.iScriptConsoleIcons;
            this.biConsoleLoad.Text = "Load";
            this.biConsoleLoad.Click += new System.EventHandler(this.biConsoleLoad_Click);
            // 
            // biConsoleRun
            // 
            this.biConsoleRun.CategoryIndex = 6;
            this.biConsoleRun.ID = "Run";
            this.biConsoleRun.ImageIndex = 3;
            this.biConsoleRun.ImageList = this.iScriptConsoleIcons;
            this.biConsoleRun.Text = "Run";
            this.biConsoleRun.Click += new System.EventHandler(this.biConsoleRun_Click);
            // 
            // biConsoleRecOn
            // 
            this.biConsoleRecOn.CategoryIndex = 6;
            this.biConsoleRecOn.ID = "Record On";
            this.biConsoleRecOn.ImageIndex = 2;
            this.biConsoleRecOn.ImageList = this.iScriptConsoleIcons;
            this.biConsoleRecOn.Text = "Record On";
            this.biConsoleRecOn.Click += new System.EventHandler(this.biConsoleRecOn_Click);
            // 
            // biConsoleRecOff
            // 
            this.biConsoleRecOff.CategoryIndex = 6;
            this.biConsoleRecOff.ID = "Record Off";
            this.biConsoleRecOff.ImageIndex = 1;
            this.biConsoleRecOff.ImageList = this.iScriptConsoleIcons;
            this.biConsoleRecOff.Text = "Record Off";
            this.biConsoleRecOff.Click += new System.EventHandler(this.biConsoleRecOff_Click);
            // 
            // pbFavoriteLayouts
            // 
            this.pbFavoriteLayouts.CategoryIndex = 0;
            this.pbFavoriteLayouts.ID = "Favori&te Layouts";
            this.pbFavoriteLayouts.Text = "Favori&te Layouts";
            this.pbFavoriteLayouts.Visible = false;
            // 
            // pbWindows
            // 
            this.pbWindows.CategoryIndex = 0;
            this.pbWindows.ID = "W&indows";
            this.pbWindows.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
                this.biRestoreLayout,
                this.biNewHorizontalTabGroup,
                this.biNewVerticalTabGroup,
                this.biMoveToPrevTabGroup,
                this.biMoveToNextTabGroup,
                this.biCloseWindow,
                this.biCloseAllFeatures});
            this.pbWindows.SeparatorIndices.AddRange(new int[] {
                1,
                5});
            this.pbWindows.Text = "W&indows";
            this.pbWindows.Popup += new System.EventHandler(this.pbWindows_Popup);
            // 
            // biRestoreLayout
            // 
            this.biRestoreLayout.CategoryIndex = 8;
            this.biRestoreLayout.ID = "Restore &Layout";
            this.biRestoreLayout.Shortcut = System.Windows.Forms.Shortcut.F3;
            this.biRestoreLayout.Text = "Restore &Layout";
            this.biRestoreLayout.Click += new System.EventHandler(this.biRestoreLayout_Click);
            // 
            // biNewHorizontalTabGroup
            // 
            this.biNewHorizontalTabGroup.CategoryIndex = 8;
            this.biNewHorizontalTabGroup.ID = "New Ho&rizontal Tab Group";
            this.biNewHorizontalTabGroup.Text = "New Ho&rizontal Tab Group";
            this.biNewHorizontalTabGroup.Click += new System.EventHandler(this.biNewHorizontalTabGroup_Click);
            // 
            // biNewVerticalTabGroup
            // 
            this.biNewVerticalTabGroup.CategoryIndex = 8;
            this.biNewVerticalTabGroup.ID = "New &Vertical Tab Group";
            this.biNewVerticalTabGroup.Text = "New &Vertical Tab Group";
            this.biNewVerticalTabGroup.Click += new System.EventHandler(this.biNewVerticalTabGroup_Click);
            // 
            // biMoveToPrevTabGroup
            // 
            this.biMoveToPrevTabGroup.CategoryIndex = 8;
            this.biMoveToPrevTabGroup.ID = "Move To &Previous Tab Group";
            this.biMoveToPrevTabGroup.Text = "Move To &Previous Tab Group";
            this.biMoveToPrevTabGroup.Click += new System.EventHandler(this.biMoveToPrevTabGroup_Click);
            // 
            // biMoveToNextTabGroup
            // 
            this.biMoveToNextTabGroup.CategoryIndex = 8;
            this.biMoveToNextTabGroup.ID = "Move To Ne&xt Tab Group";
            this.biMoveToNextTabGroup.Text = "Move To Ne&xt Tab Group";
            this.biMoveToNextTabGroup.Click += new System.EventHandler(this.biMoveToNextTabGroup_Click);
            // 
            // biCloseWindow
            // 
            this.biCloseWindow.CategoryIndex = 1;
            this.biCloseWindow.ID = "Close &Window";
            this.biCloseWindow.Shortcut = System.Windows.Forms.Shortcut.CtrlW;
            this.biCloseWindow.Text = "Close &Window";
            this.biCloseWindow.Click += new System.EventHandler(this.biCloseWindow_Click);
            // 
            // biCloseAllFeatures
            // 
            this.biCloseAllFeatures.CategoryIndex = 8;
            this.biCloseAllFeatures.ID = "&Close All Features";
            this.biCloseAllFeatures.Text = "&Close All Features";
            this.biCloseAllFeatures.Click += new System.EventHandler(this.biCloseAllFeatures_Click);
            // 
            // pbHelp
            // 
            this.pbHelp.CategoryIndex = 0;
            this.pbHelp.ID = "&Help";
            this.pbHelp.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
                this.biHelp_Contents,
                this.barItemHelp_About});
            this.pbHelp.Text = "&Help";
            // 
            // biHelp_Contents
            // 
            this.biHelp_Contents.CategoryIndex = 7;
            this.biHelp_Contents.ID = "Contents and Index";
            this.biHelp_Contents.Text = "Contents and Index";
            this.biHelp_Contents.Click += new System.EventHandler(this.biHelp_Contents_Click);
            // 
            // barItemHelp_About
            // 
            this.barItemHelp_About.CategoryIndex = 7;
            this.barItemHelp_About.ID = "&About HDT ...";
            this.barItemHelp_About.Text = "&About HDT ...";
            this.barItemHelp_About.Click += new System.EventHandler(this.barItemHelp_About_Click);
            // 
            // HDTBar
            // 
            this.HDTBar.BarName = "HDTToolBar";
            this.HDTBar.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
                this.biHDTOn,
                this.biHDTExit,
                this.biExitrIP,
                this.biExitHDTResume,
                this.biHDTReset,
                this.biHDTInit,
                this.biHDTSMI,
                this.biHDTRSM,
                this.biLBR1,
                this.biSetTF,
                this.biBPS0,
                this.biDisableBIST,
                this.biHDTOnCPUReset,
                this.biTriggerOutOnDBRdy,
                this.biSingleStep,
                this.biNodeCoreSingleStep,
                this.biStepTransfer,
                this.biFlushCache,
                this.biFlushTLB,
                this.biResetTAP,
                this.biDBReqAssert,
                this.biDBReqDeAssert,
                this.biToggleDBReq,
                this.biDBReady,
                this.biPollDBReady,
                this.biRefreshAll});
            this.HDTBar.Manager = this.mainFrameBarManager1;
            // 
            // biHDTOnCPUReset
            // 
            this.biHDTOnCPUReset.CategoryIndex = 5;
            this.biHDTOnCPUReset.ID = "biHDTOnCPUReset";
            this.biHDTOnCPUReset.ImageIndex = 22;
            this.biHDTOnCPUReset.ImageList = this.iToolBarIcons;
            this.biHDTOnCPUReset.Text = "HDTOnCPUReset";
            this.biHDTOnCPUReset.Tooltip = "Enter HDT on CPU Reset";
            this.biHDTOnCPUReset.Click += new System.EventHandler(this.biHDTOnCPUReset_Click);
            // 
            // biTriggerOutOnDBRdy
            // 
            this.biTriggerOutOnDBRdy.CategoryIndex = 5;
            this.biTriggerOutOnDBRdy.ID = "biTriggerOutOnDBRdy";
            this.biTriggerOutOnDBRdy.ImageIndex = 23;
            this.biTriggerOutOnDBRdy.ImageList = this.iToolBarIcons;
            this.biTriggerOutOnDBRdy.Text = "Trigger Out on DBRdy";
            this.biTriggerOutOnDBRdy.Tooltip = "Trigger Out on DBRdy";
            this.biTriggerOutOnDBRdy.Click += new System.EventHandler(this.biTriggerOutOnDBRdy_Click);
            // 
            // biNodeCoreSingleStep
            // 
            this.biNodeCoreSingleStep.CategoryIndex = 5;
            this.biNodeCoreSingleStep.ID = "biNodeCoreSingleStep";
            this.biNodeCoreSingleStep.ImageIndex = 10;
            this.biNodeCoreSingleStep.ImageList = this.iToolBarIcons;
            this.biNodeCoreSingleStep.ParentStyle = Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItemStyle.DropDown;
            this.biNodeCoreSingleStep.Text = "Single Step";
            this.biNodeCoreSingleStep.Visible = false;
            this.biNodeCoreSingleStep.Click += new System.EventHandler(this.SingleStepCoreClick);
            // 
            // ScriptConsoleBar
            // 
            this.ScriptConsoleBar.BarName = "ScriptConsoleToolbar";
            this.ScriptConsoleBar.Items.AddRange(new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem[] {
                this.biConsoleShow,
                this.biConsoleLoad,
                this.biConsoleRun,
                this.biConsoleRecOn,
                this.biConsoleRecOff});
            this.ScriptConsoleBar.Manager = this.mainFrameBarManager1;
            // 
            // paFeatureExplorer
            // 
            this.paFeatureExplorer.Controls.Add(this.tvFeatureList);
            this.paFeatureExplorer.Location = new System.Drawing.Point(32, 96);
            this.paFeatureExplorer.Name = "paFeatureExplorer";
            this.paFeatureExplorer.Size = new System.Drawing.Size(128, 248);
            this.paFeatureExplorer.TabIndex = 6;
            // 
            // tvFeatureList
            // 
            this.tvFeatureList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvFeatureList.ImageList = this.ilFeatures;
            this.tvFeatureList.ItemHeight = 18;
            this.tvFeatureList.Location = new System.Drawing.Point(0, 0);
            this.tvFeatureList.Name = "tvFeatureList";
            this.tvFeatureList.Size = new System.Drawing.Size(128, 248);
            this.tvFeatureList.Sorted = true;
            this.tvFeatureList.TabIndex = 4;
            this.tvFeatureList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvFeatureList_MouseDown);
            this.tvFeatureList.DoubleClick += new System.EventHandler(this.tvFeatureList_DoubleClick);
            // 
            // FrmMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(800, 486);
            this.Controls.Add(this.paFeatureExplorer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.Name = "FrmMain";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmMain_Closing);
            this.Load += new System.EventHandler(this.FrmMain_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dockingManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mainFrameBarManager1)).EndInit();
            this.paFeatureExplorer.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region Component Designer Support
        /// <summary>
        /// Required designer variable.
        /// </summary>

        private Syncfusion.Windows.Forms.Tools.DockingManager dockingManager;
        /// <summary>
        /// Every BarItem must be registered in this manager's Items as well as in its parent menu;
        /// each item created at runtime (features, recent layouts, window entries, favorites,
        /// single-step cores) is added here as well.
        /// </summary>
        private Syncfusion.Windows.Forms.Tools.XPMenus.MainFrameBarManager mainFrameBarManager1;

        private Syncfusion.Windows.Forms.Tools.XPMenus.Bar MainMenuBar;
        private Syncfusion.Windows.Forms.Tools.XPMenus.Bar HDTBar;
        private Syncfusion.Windows.Forms.Tools.XPMenus.Bar ScriptConsoleBar;

        private Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem pbFile;
        private Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem pbEdit;
        private Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem pbView;
        private Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem pbFavoriteLayouts;
        /// <summary>
        /// Holds seven fixed commands followed by one entry per open feature window. Entries are
        /// found by their Text, so renames must update them through RenameWindowsListEntry.
        /// </summary>
        private Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem pbWindows;
        private Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem pbHelp;

        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem barItem13;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem barItem14;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biOpen;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biSave;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biSaveAs;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biOpenLayout;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biSaveLayoutAs;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biExit;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biPrint;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biCopy;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biPaste;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biSaveAllToText;

        private System.Windows.Forms.Panel paFeatureExplorer;

        BarItem barItemHelp_About;

        System.ComponentModel.IContainer components;
        private System.Windows.Forms.TreeView tvFeatureList;
        /// <summary>
        /// Grows by one item for each layout opened through Open Layout; each item's ID holds the
        /// file path that biRecentItem_Click loads.
        /// </summary>
        private Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem pbRecentLayouts;

        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biHDTOn;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biLBR1;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biHDTReset;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biHDTInit;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biHDTSMI;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biHDTRSM;


        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biSingleStep;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biFlushCache;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biFlushTLB;

        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biCloseWindow;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biDBReqDeAssert;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biDBReady;

        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biRefreshAll;

        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biDBReqAssert;

        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biConsoleShow;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biConsoleRun;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biConsoleLoad;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biConsoleRecOn;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biConsoleRecOff;

        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biExitrIP;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biBPS0;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biSetTF;

        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biStepTransfer;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biResetTAP;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biPollDBReady;

        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biHDTExit;

        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biExitHDTResume;

        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biToggleDBReq;


        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biPrintPreview;
        private BarItem biHelp_Contents;
        private BarItem biRestoreLayout;

        private BarItem biNewVerticalTabGroup;

        private BarItem biMoveToPrevTabGroup;
        private BarItem biMoveToNextTabGroup;
        private BarItem biNewHorizontalTabGroup;
        private BarItem biCloseAllFeatures;
        /// <summary>
        /// Dropdown that replaces biSingleStep on multi-node or multi-core targets. Exactly one
        /// child is normally checked, and SingleStepCoreClick acts on the checked ones.
        /// </summary>
        private Syncfusion.Windows.Forms.Tools.XPMenus.ParentBarItem biNodeCoreSingleStep;

        private BarItem biDisableBIST;

        ParentBarItem pbFeatures;
        ParentBarItem pbHDT;
        ParentBarItem pbCommands;
        ParentBarItem pbMiscellaneous;
        ParentBarItem pbScriptConsole;
        BarItem biRename;

        ParentBarItem pbLogging;
        BarItem biOff;
        BarItem biFatal;
        BarItem biError;
        BarItem biWarn;
        BarItem biInfo;
        BarItem biDebug;
        BarItem biAll;

        BarItem biOptions;
        BarItem biSaveLayoutAndFeatureData;

        /// <summary>
        /// Created in the constructor rather than by the designer; it provides tab groups for the
        /// MDI children, and its tab-group state is saved into and loaded from layout files.
        /// </summary>
        private Syncfusion.Windows.Forms.Tools.TabbedMDIManager tabbedMDIManager;
        private BarItem biFind;

        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biHDTOnCPUReset;
        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biTriggerOutOnDBRdy;

        private Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biSetNodeCore;

        #endregion

        #region Node/Core selection context menu
        private ContextMenu m_selectorMenu;												/* HDT-781 */
        #endregion

        /// <summary>
        /// Joins every command-line argument that does not contain ".exe", each preceded by a
        /// space, so a path split at spaces is put back together; the caller trims the result.
        /// Arguments "HDT.exe", "my" and "lay.hdtcfg" give " my lay.hdtcfg". An empty result means
        /// no layout was given.
        /// </summary>
        private string GetCommandLineFile()
        {
            string file = "";
            string[] arrArgs = Environment.GetCommandLineArgs();

            foreach (string arrArg in arrArgs)
            {
                if (arrArg.IndexOf(".exe", 0) == -1)
                {
                    file += " " + arrArg;
                }
            }
            return file;
        }

        #region MainMenuBar Event Handlers

        private void biFeature_Click(object sender, System.EventArgs e)
        {
            // Feature menu items are created with the feature key as their Text, so the text is
            // the featureList key.
            CreateNewFeature((sender as Syncfusion.Windows.Forms.Tools.XPMenus.BarItem).Text, true);
        }

        private void dockingManager_DockStateChanged(object sender, DockStateChangeEventArgs arg)
        {
            // Forms that arrive with zero width or height are resized to 350 in that dimension so
            // they are visible. Forms that implement IHDTDockStateChanged are told whether they
            // are now float-only.
            foreach (System.Windows.Forms.Control ctrl in arg.Controls)
            {
                if (ctrl is System.Windows.Forms.Form)
                {
                    if (ctrl.Width == 0)
                    {
                        dockingManager.SetControlSize(ctrl, new Size(350, ctrl.Height));
                    }

                    if (ctrl.Height == 0)
                    {
                        dockingManager.SetControlSize(ctrl, new Size(ctrl.Width, 350));
                    }

                    if (ctrl is IHDTDockStateChanged)
                    {
                        (ctrl as IHDTDockStateChanged).FloatStateChanged(dockingManager.GetFloatOnly(ctrl));
                    }
                }
            }
        }

        private void tvFeatureList_DoubleClick(object sender, System.EventArgs e)
        {
            // A group node's text is not a feature key, so CreateNewFeature returns null for it
            // and nothing is docked.
            CreateNewFeature(tvFeatureList.SelectedNode.Text, true);
        }

        private void FrmMain_Load(object sender, System.EventArgs e)
        {
            // A layout named on the command line wins. Otherwise default.hdtcfg in the startup
            // folder is loaded, and its presence also checks Restore Layout, so WndProc keeps
            // saving it on exit. Setting TopMost on and then off brings the window to the front.
            // Load errors are only logged.
            try
            {
                System.Windows.Forms.Application.DoEvents();

                string file = GetCommandLineFile();
                if (file != "")
                {
                    LoadLayout(file.Trim(), true);
                }
                else
                {
                    Directory.SetCurrentDirectory(System.Windows.Forms.Application.StartupPath);
                    if (File.Exists("default.hdtcfg"))
                    {
                        biRestoreLayout.Checked = true;
                        LoadLayout("default.hdtcfg", false);
                    }
                    else
                    {
                        biRestoreLayout.Checked = false;
                    }
                }
                this.TopMost = true;
                this.TopMost = false;
            }
            catch (Exception ex)
            {
                Logger.log.Warn(ex.ToString());
            }
        }

        private void dockingManager_DockVisibilityChanged(object sender, DockVisibilityChangedEventArgs arg)
        {
            // Hiding a feature form through the docking manager is treated as closing it: docking
            // is disabled, its Windows-menu entry is removed, the script console state is reset if
            // that form was the console, and the form is closed and disposed.
            if ((arg.Control is System.Windows.Forms.Form) &&
                (dockingManager.GetDockVisibility(arg.Control) == false))
            {
                dockingManager.SetEnableDocking(arg.Control, false);
                RemoveFromWindowsList(arg.Control.Text);

                if ((arg.Control as System.Windows.Forms.Form).Name == "Script Console")
                {
                    ToggleScriptConsole = false;
                    m_scriptConsoleForm = null;
                }
                (arg.Control as System.Windows.Forms.Form).Close();
                (arg.Control as System.Windows.Forms.Form).Dispose();
                GC.Collect();
            }
        }

        private void RemoveFromWindowsList(string featureTabName)
        {
            // Items are collected first because removing from pbWindows.Items while enumerating it
            // would break the enumerator. Every entry with the given text is removed, so two
            // windows sharing a name both lose their entry.
            System.Collections.IEnumerator myEnumerator = pbWindows.Items.GetEnumerator();
            ArrayList itemsToRemove = new ArrayList();

            while (myEnumerator.MoveNext())
            {
                if (myEnumerator.Current is BarItem)
                {
                    itemsToRemove.Add(myEnumerator.Current);
                }
            }

            //remove the items
            foreach (Syncfusion.Windows.Forms.Tools.XPMenus.BarItem bi in itemsToRemove)
            {
                if (bi.Text == featureTabName)
                {
                    pbWindows.Items.Remove(bi);
                    pbWindows.SeparatorIndices.Add(6);
                }
            }
        }

        private void biOpenLayout_Click(object sender, System.EventArgs e)
        {
            // The user is asked to save only when a layout was opened earlier or a non-console
            // feature is open. Yes saves (through Save Layout As when no file is current) and
            // closes all features, No only closes them, and Cancel aborts before anything is
            // loaded.
            OpenFileDialog openLayout = new OpenFileDialog();
            openLayout.InitialDirectory = ".";
            openLayout.Filter = "HDT Layout Files(*.hdtcfg)|*.hdtcfg|All Files(*.*)|*.*";
            if (openLayout.ShowDialog() == DialogResult.OK)
            {
                if (m_CurrnetLayoutFile != "" || IsFeatureOpened)
                {
                    DialogResult result = MessageBox.Show(this, "Do you want to save the current Layout", this.Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        if (m_CurrnetLayoutFile == "")
                            biSaveLayoutAs_Click(biSaveLayoutAs, new System.EventArgs());
                        else SaveLayout(m_CurrnetLayoutFile, false);

                        CloseAllFeatures();
                    }
                    else if (result == DialogResult.No)
                    {
                        CloseAllFeatures();
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        return;
                    }
                }
                // Every successful open adds a Recent Layouts entry, even for a file already
                // listed.
                AddRecentLayout(openLayout.FileName);
                LoadLayout(openLayout.FileName, true);
                m_CurrnetLayoutFile = openLayout.FileName;
            }
        }
        /// <summary>
        /// True when any docked Form other than the script console is open. Each docked Form is
        /// cast to IHDTForm, so every docked Form is expected to implement it.
        /// </summary>
        bool IsFeatureOpened
        {
            get
            {
                bool retVal = false;
                System.Collections.IEnumerator myEnumerator = dockingManager.Controls;
                while (myEnumerator.MoveNext())
                {
                    if ((myEnumerator.Current is System.Windows.Forms.Form) && (!((IHDTForm)myEnumerator.Current).FormData.feature.Equals(FeatureNames.ScriptConsoleForm)))
                    {
                        retVal = true;
                    }
                }
                return retVal;
            }
        }

        private void biSaveLayoutAs_Click(object sender, System.EventArgs e)
        {
            // The chosen name is passed on as typed; SaveLayout appends ".hdtcfg" when it is
            // missing.
            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.Filter = "HDT Layout Files(*.hdtcfg)|*.hdtcfg|All Files(*.*)|*.*";
            DialogResult res = saveFile.ShowDialog();
            if (res == DialogResult.OK)
            {
                SaveLayout(saveFile.FileName, false);
            }
        }

        private void biExit_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void biRecentItem_Click(object sender, System.EventArgs e)
        {
            // The recent item's ID holds the full layout path set in AddRecentLayout.
            LoadLayout((sender as Syncfusion.Windows.Forms.Tools.XPMenus.BarItem).ID, true);
        }
        #endregion

        private void AddDockableForm(System.Windows.Forms.Form form)
        {
            // DockControl with size 0 would shrink the form, so its size is captured first and
            // reapplied both to the docking manager and to the form. Tag must hold the int image
            // index that CreateFeatureForm stored there.
            Size saveSize = new Size(form.Width, form.Height);
            dockingManager.DockControl(form, this, DockingStyle.Right, 0);
            dockingManager.SetAsMDIChild(form, true);
            dockingManager.SetControlSize(form, saveSize);
            dockingManager.SetDockIcon(form, (int)form.Tag);
            form.Height = saveSize.Height;
            form.Width = saveSize.Width;
        }

        private System.Windows.Forms.Form CreateNewFeature(string featureName, bool show)
        {
            // Creates the form and then, for features whose FeatureInfo names an XML file, passes
            // that path as the only element of InitializeForm's list. The public CreateFeature can
            // call InitializeForm a second time with caller objects.
            Form form = CreateFeatureForm(featureName, "", show);

            if (HDTFeatures.featureList.Contains(featureName) &&
                ((form is IHDTInitialize)))
            {
                if (((FeatureInfo)(HDTFeatures.featureList[featureName])).m_xmlFile.Length > 0)
                {
                    string xmlFile = ((FeatureInfo)(HDTFeatures.featureList[featureName])).m_xmlFile;
                    ArrayList objects = new ArrayList();
                    objects.Add(xmlFile);
                    (form as IHDTInitialize).InitializeForm(objects);
                }
            }

            if (show && (form != null))
            {
                AddDockableForm(form);
            }

            return form;
        }

        /// <summary>
        /// Instantiates the controller from FeatureInfo.controllerType with its default constructor
        /// and the form from featureType with (feature name, controller); unknown feature names
        /// return null. Arguments are passed by position, so the form type must have a matching
        /// two-argument constructor.
        /// </summary>
        private System.Windows.Forms.Form CreateFeatureForm(string featureName, string formName, bool show)
        {
            System.Windows.Forms.Form f = null;
            if (HDTFeatures.featureList.Contains(featureName))
            {
                FeatureInfo fi = (FeatureInfo)(HDTFeatures.featureList[featureName]);
                IHDTController hdtFormController = (IHDTController)System.Activator.CreateInstance(fi.controllerType);
                object[] arr = new object[2];
                arr[0] = featureName;
                arr[1] = hdtFormController;
                f = (System.Windows.Forms.Form)System.Activator.CreateInstance(fi.featureType, arr);

                if ((f != null) && (f is IHDTForm))
                {
                    f.Tag = fi.imageIndex;
                    // An empty formName, or one containing the feature name, asks GetUniqueName
                    // for a fresh name; any non-empty formName then replaces it. With "Registers"
                    // and "", the result is whatever GetUniqueName returns for "Registers"; with
                    // "My Regs", it is "My Regs".
                    if (formName.IndexOf(featureName, 0) != -1 || formName == "")
                    {
                        featureName = FormUtilities.GetUniqueName(featureName);
                    }

                    if (formName.Length > 0)
                    {
                        featureName = formName;
                    }

                    f.Text = featureName;
                    f.Name = featureName;

                    // A top-level Form cannot be placed inside another control, so a form to be
                    // docked becomes non-top-level and borderless before the docking manager hosts
                    // it.
                    if (show)
                    {
                        f.TopLevel = false;
                        f.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                    }

                    // The script console is the only feature that gets no Windows-menu entry,
                    // which keeps it out of Close All and window switching.
                    if (!((IHDTForm)f).FormData.feature.Equals(FeatureNames.ScriptConsoleForm))
                    {
                        AddToWindowsMenuList(f.Text, f);
                    }

                    // Printable features get a Print item (Ctrl+P) in their own context menu,
                    // which reuses biPrint_Click on the active feature; a context menu is created
                    // when the form has none.
                    if (f is IHDTPrintable)
                    {
                        MenuItem printMenuItem = new MenuItem("&Print", new EventHandler(biPrint_Click));
                        printMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlP;

                        if (f.ContextMenu != null)
                        {
                            f.ContextMenu.MenuItems.Add(printMenuItem);
                        }
                        else
                        {
                            f.ContextMenu = new ContextMenu();
                            f.ContextMenu.MenuItems.Add(printMenuItem);
                        }
                    }

                    // The Properties item is added only when a context menu exists and
                    // PropertyPage has properties for the original feature name in arr[0], not the
                    // unique window name. biOptions_Click recognizes the MenuItem sender and opens
                    // that feature's page.
                    if (f.ContextMenu != null && HDTProperties.PropertyPage.Properties.GetProperties((string)arr[0]) != null)
                    {
                        MenuItem propMenuItem = new MenuItem("Properties", new EventHandler(biOptions_Click));
                        f.ContextMenu.MenuItems.Add(propMenuItem);
                    }
                }
            }
            return f;
        }

        private void AddRecentLayout(string layout)
        {
            // No duplicate check is made; the layout path is both the item text and its ID.
            Syncfusion.Windows.Forms.Tools.XPMenus.BarItem recentLayout = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem(layout);
            recentLayout.Click += new EventHandler(biRecentItem_Click);
            recentLayout.ID = layout;
            mainFrameBarManager1.Items.Add(recentLayout);
            pbRecentLayouts.Items.Add(recentLayout);
        }

        private void LoadLayout(string fileName, bool saveFeatureData)
        {
            try
            {
                // Reads "MainFormData" first so SetFrmMainData recreates and docks the feature
                // forms before bar, dock and tab-group states are applied to them. A saved
                // PropertyPage dataset replaces the current configuration. The saveFeatureData
                // flag decides whether saved per-form data is restored. Any exception is logged as
                // a warning.
                FileStream strm = new FileStream(fileName, System.IO.FileMode.Open);
                AppStateSerializer ser = new AppStateSerializer(SerializeMode.BinaryFmtStream, strm);

                System.Object o = ser.DeserializeObject("MainFormData");
                if (o is FrmMainData)
                {
                    SetFrmMainData((FrmMainData)o, saveFeatureData);
                    mainFrameBarManager1.LoadBarState(ser);
                    dockingManager.LoadDockState(ser);
                    tabbedMDIManager.LoadTabGroupStates(ser);
                }

                if (ser.DeserializeObject("PropertyPage") != null)
                {
                    HDTProperties.PropertyPage.Properties.CurrentConfig = (System.Data.DataSet)ser.DeserializeObject("PropertyPage");
                }
                strm.Close();
            }
            catch (Exception e)
            {
                Logger.log.Warn(e.ToString());
            }
        }

        private void SaveLayout(string fileName, bool loadFeatureData)
        {
            try
            {
                // Windows are renumbered first so the saved names are compact. "default" becomes
                // "default.hdtcfg", and FileMode.Create overwrites an existing file. Sections are
                // written under the keys LoadLayout reads, and PersistNow writes them to the
                // stream. Only IOException is reported to the user.
                RenameFeatures();
                if (!fileName.EndsWith(".hdtcfg"))
                {
                    fileName += ".hdtcfg";
                }
                FileStream strm = new FileStream(fileName, System.IO.FileMode.Create);
                AppStateSerializer ser = new AppStateSerializer(SerializeMode.BinaryFmtStream, strm);

                FrmMainData data = GetFrmMainData(loadFeatureData);
                ser.SerializeObject("MainFormData", data, true);
                ser.SerializeObject("PropertyPage", HDTProperties.PropertyPage.Properties.CurrentConfig, true);

                mainFrameBarManager1.SaveBarState(ser);
                tabbedMDIManager.SaveTabGroupStates(ser);

                dockingManager.SaveDockState(ser);
                ser.PersistNow();

                strm.Close();
            }
            catch (IOException e)
            {
                MessageBox.Show(e.Message, "Save Error");
            }
        }

        private System.Windows.Forms.Control GetFeatureWindow(string featureName)
        {
            // Returns the first docked control whose Text matches. A match that is not a Form
            // yields null, because of the as cast.
            System.Windows.Forms.Control retCtrl = null;
            System.Collections.IEnumerator myEnumerator = dockingManager.Controls;

            while (myEnumerator.MoveNext())
            {
                System.Windows.Forms.Control ctrl = (System.Windows.Forms.Control)myEnumerator.Current;
                if (ctrl.Text == featureName)
                {
                    retCtrl = ctrl as System.Windows.Forms.Form;
                    break;
                }
            }

            return retCtrl;
        }

        private void AddToWindowsMenuList(string windowText, System.Windows.Forms.Control ctrl)
        {
            // The new entry becomes the checked one, and separator index 6 is added again after
            // each insertion.
            Syncfusion.Windows.Forms.Tools.XPMenus.BarItem bi = new Syncfusion.Windows.Forms.Tools.XPMenus.BarItem(windowText);
            bi.Click += new EventHandler(biWndListItem_Click);

            mainFrameBarManager1.Items.Add(bi);
            pbWindows.Items.Add(bi);
            CheckWindowsListItem(bi);
            pbWindows.SeparatorIndices.Add(6);
        }

        private void biWndListItem_Click(object sender, System.EventArgs e)
        {
            // The feature window gets focus, and the MDI child with the same text is activated, so
            // its tab is brought forward.
            if (sender is Syncfusion.Windows.Forms.Tools.XPMenus.BarItem)
            {
                Syncfusion.Windows.Forms.Tools.XPMenus.BarItem bi = (Syncfusion.Windows.Forms.Tools.XPMenus.BarItem)sender;
                System.Windows.Forms.Control targetCtrl = GetFeatureWindow(bi.Text);
                if (targetCtrl != null && targetCtrl is System.Windows.Forms.Form)
                {
                    // set focus so that native menus and events work.
                    targetCtrl.Focus();
                    foreach (System.Windows.Forms.Form childForm in tabbedMDIManager.MdiChildren)
                    {
                        if (childForm.Text == targetCtrl.Text)
                            childForm.Activate();
                    }
                    CheckWindowsListItem(bi);
                }
            }
        }

        /// <summary>
        /// Gives the window list radio behavior: every other entry is unchecked, except Restore
        /// Layout, whose check is an on-off setting. "&amp;Close All Features" is never checked
        /// itself.
        /// </summary>
        private void CheckWindowsListItem(Syncfusion.Windows.Forms.Tools.XPMenus.BarItem bi)
        {
            System.Collections.IEnumerator myEnumerator = pbWindows.Items.GetEnumerator();

            while (myEnumerator.MoveNext())
            {
                if (myEnumerator.Current is Syncfusion.Windows.Forms.Tools.XPMenus.BarItem)
                {
                    Syncfusion.Windows.Forms.Tools.XPMenus.BarItem wbi = myEnumerator.Current as Syncfusion.Windows.Forms.Tools.XPMenus.BarItem;
                    if (wbi.Text != "Restore &Layout")
                    {
                        if (wbi != bi)
                        {
                            if (wbi.Checked == true)
                            {
                                wbi.Checked = false;
                            }
                        }
                    }
                }
            }

            if (bi.Text != "&Close All Features")
            {
                bi.Checked = true;
            }
        }

        #region Fill Feature Menu From Config File
        /// <summary>
        /// First pass: collects distinct non-empty group names that are not already tree roots;
        /// features with an empty group appear nowhere. The groups are sorted and each becomes a
        /// tree root plus a Features submenu. Second pass: adds each feature as a child node. Third
        /// pass: inserts each feature into its group submenu in alphabetical order. featureList key
        /// order does not matter because the tree sorts itself and InsertMenuItems sorts the menus.
        /// </summary>
        private void populateFeatureList()
        {
            bool exists = false;
            int index = 0;
            ArrayList groups = new ArrayList();
            FeatureInfo fi;

            foreach (string key in HDTFeatures.featureList.Keys)
            {
                fi = (FeatureInfo)(HDTFeatures.featureList[key]);
                foreach (TreeNode tn in tvFeatureList.Nodes)
                {
                    if (tn.Text.Equals(fi.featureGroup))
                    {
                        exists = true;
                        break;
                    }
                }
                if (exists)
                {
                    exists = false;
                }
                else if ((!fi.featureGroup.Equals("") && (groups.LastIndexOf(fi.featureGroup) == -1)))
                {
                    groups.Add(fi.featureGroup);
                }
            }

            groups.Sort();
            foreach (string group in groups)
            {
                tvFeatureList.Nodes.Add(group);
                // populate HDT->features with BarItems
                ParentBarItem pbi = new ParentBarItem(group);
                mainFrameBarManager1.Items.Add(pbi);
                pbFeatures.Items.Add(pbi);
                index++;
            }

            foreach (TreeNode tn in tvFeatureList.Nodes)
            {
                foreach (string key in HDTFeatures.featureList.Keys)
                {
                    fi = (FeatureInfo)(HDTFeatures.featureList[key]);
                    if (tn.Text.Equals(fi.featureGroup))
                    {
                        TreeNode node = new TreeNode(key, fi.imageIndex, fi.imageIndex);
                        tn.Nodes.Add(node);
                    }
                }
            }

            foreach (ParentBarItem pb in pbFeatures.Items)
            {
                FeatureInfo info;
                foreach (string key in HDTFeatures.featureList.Keys)
                {
                    info = (FeatureInfo)(HDTFeatures.featureList[key]);
                    if (pb.Text.Equals(info.featureGroup))
                    {
                        BarItem bit = new BarItem(key);
                        bit.Click += new EventHandler(biFeature_Click);
                        mainFrameBarManager1.Items.Add(bit);
                        bit.ImageList = ilFeatures;
                        bit.ImageIndex = info.imageIndex;
                        InsertMenuItems(pb, bit);
                    }
                }
            }
        }

        private void InsertMenuItems(ParentBarItem pb, Syncfusion.Windows.Forms.Tools.XPMenus.BarItem biInsert)
        {
            // Finds the insert position by sorting the existing texts together with the new one.
            // With "Alpha" and "Gamma" present, inserting "Beta" gives the sorted list Alpha,
            // Beta, Gamma, so the item goes in at index 1.
            ArrayList names = new ArrayList();
            foreach (Syncfusion.Windows.Forms.Tools.XPMenus.BarItem bi in pb.Items)
            {
                names.Add(bi.Text);
            }
            names.Add(biInsert.Text);
            names.Sort();
            int index = names.IndexOf(biInsert.Text, 0);
            if (index != -1)
            {
                pb.Items.Insert(index, biInsert);
            }
        }
        #endregion

        #region Fill Favorites Menu from Favorites Directory
        /// <summary>
        /// Scans StartupPath\FavoriteLayouts for .hdtcfg files and adds only those whose
        /// "MainFormData" deserializes to FrmMainData, storing the full path in the item ID.
        /// Subfolders become submenus through populateFavoritesViewFromPath. A missing folder is
        /// ignored silently; other errors are logged and end the scan.
        /// </summary>
        private void populateFavoritesView()
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(System.Windows.Forms.Application.StartupPath + "\\FavoriteLayouts\\");
                FileInfo[] fileList = dir.GetFiles();
                DirectoryInfo[] dirList = dir.GetDirectories();
                for (int i = 0; i < fileList.Length; i++)
                {
                    string sj = fileList[i].ToString();
                    if (sj.EndsWith(".hdtcfg"))
                    {
                        FileStream fileStr = new FileStream(System.Windows.Forms.Application.StartupPath + "\\FavoriteLayouts\\" + sj, System.IO.FileMode.Open);
                        AppStateSerializer ser = new AppStateSerializer(SerializeMode.BinaryFmtStream, fileStr);

                        System.Object o = ser.DeserializeObject("MainFormData");
                        if (o is FrmMainData)
                        {
                            new TreeNode(sj);
                            BarItem bi = new BarItem(sj);
                            bi.ID = fileList[i].FullName;
                            bi.Click += new EventHandler(biFavorite_Click);
                            mainFrameBarManager1.Items.Add(bi);
                            pbFavoriteLayouts.Items.Add(bi);

                        }
                        fileStr.Close();
                    }
                }
                for (int i = 0; i < dirList.Length; i++)
                {
                    ParentBarItem pbi = new ParentBarItem(dirList[i].Name);
                    mainFrameBarManager1.Items.Add(pbi);
                    pbFavoriteLayouts.Items.Add(pbi);
                    string subDir = dirList[i].FullName;
                    populateFavoritesViewFromPath(subDir, pbi);
                }
            }
            catch (System.Exception e)
            {
                if (!(e is System.IO.DirectoryNotFoundException))
                {
                    Logger.log.Error(e.ToString());
                }
                else { /* do nothing */ }
            }
        }

        /// <summary>
        /// Same scan as populateFavoritesView for one subfolder, recursing into deeper folders.
        /// Errors are only written to the console, and an error skips the rest of that folder.
        /// </summary>
        private void populateFavoritesViewFromPath(string path, ParentBarItem pbiParent)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                FileInfo[] fileList = dir.GetFiles();
                DirectoryInfo[] dirList = dir.GetDirectories();
                for (int i = 0; i < fileList.Length; i++)
                {
                    string sj = fileList[i].ToString();
                    if (sj.EndsWith(".hdtcfg"))
                    {
                        FileStream fileStr = new FileStream(path + "\\" + sj, System.IO.FileMode.Open);
                        AppStateSerializer ser = new AppStateSerializer(SerializeMode.BinaryFmtStream, fileStr);

                        System.Object o = ser.DeserializeObject("MainFormData");
                        if (o is FrmMainData)
                        {
                            new TreeNode(sj);
                            BarItem bi = new BarItem(sj);
                            bi.ID = fileList[i].FullName;
                            bi.Click += new EventHandler(biFavorite_Click);
                            mainFrameBarManager1.Items.Add(bi);
                            pbiParent.Items.Add(bi);
                        }
                        fileStr.Close();
                    }
                }
                for (int i = 0; i < dirList.Length; i++)
                {
                    ParentBarItem pbi = new ParentBarItem(dirList[i].Name);
                    mainFrameBarManager1.Items.Add(pbi);
                    pbiParent.Items.Add(pbi);
                    string subDir = dirList[i].FullName;
                    populateFavoritesViewFromPath(subDir, pbi);
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }
        }
        #endregion

        #region Save/Save As Feature layout
        private void SetFrmMainData(FrmMainData fd, bool saveFeatureData)
        {
            // Controls are copied into a list first because closing them changes
            // dockingManager.Controls. Only Forms are closed, so the status panel and explorer
            // survive.
            System.Collections.IEnumerator myEnumerator = dockingManager.Controls;

            ArrayList controlsToRemove = new ArrayList();
            while (myEnumerator.MoveNext())
            {
                controlsToRemove.Add(myEnumerator.Current);
            }

            foreach (System.Windows.Forms.Control ctrl in controlsToRemove)
            {
                if (ctrl is System.Windows.Forms.Form)
                {
                    Form f = ctrl as System.Windows.Forms.Form;
                    dockingManager.SetEnableDocking(ctrl, false);
                    f.Close();
                }
            }

            // Each saved entry is recreated under its saved window name; null entries and unknown
            // features are skipped. A form named "Script Console" becomes the current console
            // again. When saveFeatureData is true, the full saved FormData is restored into the
            // new form.
            foreach (FormDataObject fdo in fd.featureForms)
            {
                if (fdo != null)
                {
                    Form f = CreateFeatureForm(fdo.feature, fdo.formName, true);
                    if (f == null)
                    {
                        continue;
                    }
                    if (f.Name == "Script Console")
                    {
                        ToggleScriptConsole = true;
                        m_scriptConsoleForm = f;
                    }

                    if (saveFeatureData)
                    {
                        (f as IHDTForm).FormData = fdo;
                    }

                    dockingManager.DockControl(f, this, DockingStyle.Right, 0);
                    dockingManager.SetDockIcon(f, (int)f.Tag);
                }
            }
        }

        /// <summary>
        /// Records the main window position and size plus one entry per docked IHDTForm that has
        /// FormData. With loadFeatureData true, the form's full FormData is stored, with formName
        /// refreshed from its current Name; otherwise only feature and formName are stored, so a
        /// later load opens empty windows.
        /// </summary>
        private FrmMainData GetFrmMainData(bool loadFeatureData)
        {
            FrmMainData fmd = new FrmMainData();
            fmd.posx = this.Location.X;
            fmd.posy = this.Location.Y;
            fmd.height = this.Height;
            fmd.width = this.Width;

            System.Collections.IEnumerator myEnumerator = dockingManager.Controls;

            while (myEnumerator.MoveNext())
            {
                if ((myEnumerator.Current is IHDTForm) && (((IHDTForm)myEnumerator.Current).FormData != null))
                {
                    if ((myEnumerator.Current as System.Windows.Forms.Form).Name == "Script Console")
                    {
                        ToggleScriptConsole = true;
                        m_scriptConsoleForm = myEnumerator.Current as System.Windows.Forms.Form;
                    }

                    if (loadFeatureData)
                    {
                        ((IHDTForm)myEnumerator.Current).FormData.formName = (myEnumerator.Current as System.Windows.Forms.Form).Name;
                        fmd.featureForms.Add(((IHDTForm)myEnumerator.Current).FormData);
                    }
                    else
                    {
                        FormDataObject fdo = new FormDataObject((myEnumerator.Current as IHDTForm).FormData.feature, (myEnumerator.Current as IHDTForm).FormData.formName);
                        fmd.featureForms.Add(fdo);
                    }

                }
            }
            return fmd;
        }

        private void RenameFeatures()
        {
            // Resets the unique-name table and renames, in dock order, only forms whose text still
            // contains their feature name, so windows the user renamed keep their names. The dock
            // label, form and parent container all get the new name.
            System.Collections.IEnumerator myEnumerator = dockingManager.Controls;

            ArrayList controlsToRename = new ArrayList();
            FormUtilities.ResetUniqueHash();
            while (myEnumerator.MoveNext())
            {
                controlsToRename.Add(myEnumerator.Current);
            }

            foreach (System.Windows.Forms.Control ctrl in controlsToRename)
            {
                if (((ctrl is System.Windows.Forms.Form) && (ctrl is IHDTForm)&&((((IHDTForm)ctrl).FormData) != null)) && (!(((IHDTForm)ctrl).FormData.feature.Equals(FeatureNames.ScriptConsoleForm))) && (ctrl.Text.IndexOf(((IHDTForm)ctrl).FormData.feature, 0) != -1))
                {
                    string uniqueName = FormUtilities.GetUniqueName(((IHDTForm)ctrl).FormData.feature);
                    dockingManager.SetDockLabel(ctrl, uniqueName);
                    ctrl.Text = uniqueName;
                    ctrl.Name = uniqueName;
                    ctrl.Parent.Text = uniqueName;
                }
            }
        }

        private void RenameWindowsListEntry(string featureTabName, string newname)
        {
            // Every Windows-menu entry with the old text gets the new text; callers pass the name
            // shown before the change.
            System.Collections.IEnumerator myEnumerator = pbWindows.Items.GetEnumerator();

            ArrayList bisTemp = new ArrayList();
            while (myEnumerator.MoveNext())
            {
                if (myEnumerator.Current is Syncfusion.Windows.Forms.Tools.XPMenus.BarItem)
                    bisTemp.Add(myEnumerator.Current as Syncfusion.Windows.Forms.Tools.XPMenus.BarItem);
            }

            foreach (Syncfusion.Windows.Forms.Tools.XPMenus.BarItem bi in bisTemp)
            {
                if (bi.Text == featureTabName)
                {
                    bi.Text = newname;
                }
            }
        }
        #endregion

        private void biFavorite_Click(object sender, System.EventArgs e)
        {
            LoadLayout((sender as Syncfusion.Windows.Forms.Tools.XPMenus.BarItem).ID, true);
        }

        private void biScriptConsole_Click(object sender, System.EventArgs e)
        {
            ShowScriptConsole();
        }

        /// <summary>
        /// When the console is not shown, the stored form is docked at the bottom with height 150,
        /// or a new one is created if none exists. When it is shown and stored, docking is
        /// disabled, which hides it while keeping the instance. When it is shown but nothing is
        /// stored, the docked "Script Console" form is found and closed.
        /// </summary>
        private void ShowScriptConsole()
        {
            if (ToggleScriptConsole == false)
            {
                if (m_scriptConsoleForm == null)
                {
                    Form sc = CreateFeatureForm(FeatureNames.ScriptConsoleForm, FeatureNames.ScriptConsoleForm, true);

                    if (sc != null)
                    {
                        FeatureInfo fi = (FeatureInfo)(HDTFeatures.featureList[FeatureNames.ScriptConsoleForm]);
                        dockingManager.DockControl(sc, this, DockingStyle.Bottom, 150);
                        dockingManager.SetDockIcon(sc, fi.imageIndex);
                        ToggleScriptConsole = true;
                        m_scriptConsoleForm = sc;
                    }
                }
                else
                {
                    FeatureInfo fi = (FeatureInfo)(HDTFeatures.featureList[FeatureNames.ScriptConsoleForm]);
                    dockingManager.DockControl(m_scriptConsoleForm, this, DockingStyle.Bottom, 150);
                    dockingManager.SetDockIcon(m_scriptConsoleForm, fi.imageIndex);
                    ToggleScriptConsole = true;
                }
            }
            else
            {
                System.Collections.IEnumerator myEnumerator = dockingManager.Controls;

                if (m_scriptConsoleForm == null)
                {
                    bool isClosed = false;
                    while ((!isClosed) && (myEnumerator.MoveNext()))
                    {
                        if ((myEnumerator.Current is IHDTForm) && (((IHDTForm)myEnumerator.Current).FormData != null) && ((myEnumerator.Current as System.Windows.Forms.Form).Name == "Script Console"))
                        {
                            dockingManager.SetEnableDocking(myEnumerator.Current as System.Windows.Forms.Form, false);
                            ToggleScriptConsole = false;
                            (myEnumerator.Current as System.Windows.Forms.Form).Close();
                            isClosed = true;
                        }
                    }
                }
                else
                {
                    dockingManager.SetEnableDocking(m_scriptConsoleForm, false);
                    ToggleScriptConsole = false;
                }
            }
        }
        
        /// <summary>
        /// 42 pixels cover the dock frame and margins, and each row adds RowHeight, up to three
        /// rows. With RowHeight 20, 2 rows give 82, and 5 rows give 142, which is capped to 102.
        /// </summary>
        private int GetStatusInfoDockHeight(StatusInfoControl statusInfo)
        {
            int statusDockHeight = 42; // dock & docking bars & margins etc
            statusDockHeight += statusInfo.RowHeight * statusInfo.RowCount;
            if (statusDockHeight > (42 + (statusInfo.RowHeight * 3)))
            {
                statusDockHeight = 42 + (statusInfo.RowHeight * 3);
            }
            return statusDockHeight;
        }

        private void biSave_Click(object sender, System.EventArgs e)
        {
            // Saves only when the active feature implements IHDTSaveable; otherwise the click does
            // nothing.
            IHDTForm form = GetActiveFeature();
            if ((form != null) && (form is IHDTSaveable))
            {
                (form as IHDTSaveable).SaveForm();
            }
        }

        private void biSaveAs_Click(object sender, System.EventArgs e)
        {
            IHDTForm form = GetActiveFeature();
            if ((form != null) && (form is IHDTSaveable))
            {
                (form as IHDTSaveable).SaveFormAs();
            }
        }

        /// <summary>
        /// Looks first at the active MDI child's ActiveControl, which holds the feature form in
        /// tabbed windows, then falls back to the docking manager's active control for docked and
        /// floating windows. Returns null when neither is an IHDTForm.
        /// </summary>
        private IHDTForm GetActiveFeature()
        {
            IHDTForm form = null;

            if ((this.ActiveMdiChild != null) && (this.ActiveMdiChild.ActiveControl is IHDTForm))
            {
                form = this.ActiveMdiChild.ActiveControl as IHDTForm;
            }

            if ((form == null) && (dockingManager.ActiveControl is IHDTForm))
            {
                form = dockingManager.ActiveControl as IHDTForm;
            }

            return form;
        }

        /// <summary>
        /// Includes every IHDTForm in the docking manager, the script console among them.
        /// </summary>
        public ArrayList GetFeatures()
        {
            ArrayList features = new ArrayList();

            System.Collections.IEnumerator myEnumerator = dockingManager.Controls;
            while (myEnumerator.MoveNext())
            {
                if (myEnumerator.Current is IHDTForm)
                {
                    features.Add(myEnumerator.Current);
                }
            }
            return features;
        }

        private void pbFile_BeforePopup(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every File item is reset to disabled with generic text first, so nothing stays
            // enabled from an earlier popup, and then re-enabled according to what the active
            // feature supports. Clearing biRename.Tag makes Rename act on the active feature
            // instead of a window chosen from a dock context menu.
            IHDTForm form = GetActiveFeature();

            this.biSave.Text = "Save";
            this.biSave.Enabled = false;
            this.biSaveAs.Text = "Save As...";
            this.biSaveAs.Enabled = false;
            this.biRename.Text = "Re&name...";
            this.biRename.Enabled = false;
            this.biRename.Tag = null;
            this.biPrint.Text = "Print";
            this.biPrint.Enabled = false;
            this.biPrintPreview.Enabled = false;

            if (form != null)
            {
                this.biRename.Text = "Re&name " + form.FormData.formName;
                this.biRename.Enabled = true;
                if ((form is IHDTSaveable) && ((form as IHDTSaveable).SaveEnabled()))
                {
                    this.biSave.Text = "Save " + form.FormData.formName;
                    this.biSave.Enabled = true;
                }

                if ((form is IHDTSaveable) && ((form as IHDTSaveable).SaveAsEnabled()))
                {
                    this.biSaveAs.Text = "Save " + form.FormData.formName + " As...";
                    this.biSaveAs.Enabled = true;
                }

                if (form is IHDTPrintable)
                {
                    this.biPrint.Enabled = true;
                    this.biPrintPreview.Enabled = true;
                    this.biPrint.Text = "Print " + form.FormData.formName;
                }
            }
        }

        private void biOpen_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // A file that FormUtilities.LoadFormData does not return as FormDataObject is
                // rejected. A feature that cannot be created leaves f null, and the FormData
                // assignment then throws into the catch, which shows the same error.
                System.Object o = FormUtilities.LoadFormData(ofd.FileName);
                if (o is FormDataObject)
                {
                    try
                    {
                        FormDataObject fdo = o as FormDataObject;
                        Form f = CreateFeatureForm(fdo.feature, "", true);
                        (f as IHDTForm).FormData = fdo;
                        dockingManager.DockControl(f, this, DockingStyle.Right, 0);
                        dockingManager.SetDockIcon(f, (int)f.Tag);
                        dockingManager.SetAsMDIChild(f, true);

                        string oldName = f.Text;
                        // The window is renamed after the file name, and its Windows-menu entry is
                        // renamed from the generated name to the new one.
                        string newName = SetFeatureName(f, ofd.FileName);
                        RenameWindowsListEntry(oldName, newName);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Not a valid HDT Feature Save File.", "HDT File Open Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    MessageBox.Show("Not a valid HDT Feature Save File.", "HDT File Open Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Strips the folder and everything from the first dot: "C:\data\regs.v2.sav" becomes
        /// "regs.v2.sav" and then "regs". A name without a dot makes Substring throw, which
        /// biOpen_Click catches. The form and its parent container both get the unique name.
        /// </summary>
        private string SetFeatureName(Form form, string fileName)
        {
            fileName = fileName.Remove(0, fileName.LastIndexOf("\\") + 1);
            fileName = fileName.Substring(0, fileName.IndexOf("."));
            string uniqueName = FormUtilities.GetUniqueName(fileName);
            form.Text = uniqueName;
            form.Name = uniqueName;
            form.Parent.Name = uniqueName;
            form.Parent.Text = uniqueName;
            return uniqueName;
        }

        private void biPrint_Click(object sender, System.EventArgs e)
        {
            IHDTForm form = GetActiveFeature();
            if ((form != null) && (form is IHDTPrintable))
            {
                try
                {
                    // A null print document skips the dialog. Any exception, printer failures
                    // included, is shown to the user and logged.
                    PrintDocument doc = (form as IHDTPrintable).GetPrintDocument();
                    if (doc != null)
                    {
                        PrintDialog pd = new PrintDialog();
                        pd.Document = doc;
                        if (pd.ShowDialog() == DialogResult.OK)
                        {
                            pd.Document.Print();
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "An error occurred attempting to print. Please check your connection to the Printer. (Windows has reported the following message - " + ex.Message + ")", "Print Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Logger.log.Warn(ex.ToString());
                }
            }
        }

        private void jtagLib_OnHDTOff(object sender, JTagArgs e)
        {
            // An event that carries a Core is logged as an error but still handled; the DBReady
            // state of all CPUs is then queried with the argument true.
            if (e.Core != null)
            {
                Logger.log.Error("Someone has called HDTOff on an individual core.THIS IS NOT CORRECT");
            }
            JTagOperation.IsDBReadyAssertedAll(true);
        }

        private void OnDBReadyAssertedAll(DBReadyState dbReadyState)
        {
            // Polling is wanted when the toolbar button is checked or PollDBReady was set;
            // otherwise the active feature decides through IPollDBReady. Only an ALL_LOW state
            // starts polling.
            bool pollDBReady = false;

            if (biPollDBReady.Checked || m_pollDBReady)
            {
                pollDBReady = true;
            }
            else
            {
                IHDTForm form = GetActiveFeature();
                if (form is IPollDBReady)
                {
                    pollDBReady = (form as IPollDBReady).PollDBReady;
                }
            }

            if ((pollDBReady) && (dbReadyState == DBReadyState.ALL_LOW))
            {
                System.Windows.Forms.Application.DoEvents();
                // The handler unregisters itself while the modal polling dialog runs, so DBReady
                // changes during polling cannot re-enter it and open a second dialog; it is
                // re-added to the end afterwards. Cancel unchecks the Poll button.
                JTagOperation.RemoveDBReadyChangedDelegate(m_OnDBReadyAssertedAll);

                FrmPollingDBRdy frmPollingDBRdy = new FrmPollingDBRdy();
                if (frmPollingDBRdy.StartPolling() == DialogResult.Cancel)
                {
                    biPollDBReady.Checked = false;
                }

                JTagOperation.AddDBReadyChangedDelegateToEnd(m_OnDBReadyAssertedAll);
            }
        }

        public bool PollDBReady
        {
            get { return m_pollDBReady; }
            set { m_pollDBReady = value; }
        }

        // JIRA 1351 START
        public bool PollDBReadyButtonChecked
        {
            get
            {
                return biPollDBReady.Checked;
            }
            set
            {
                biPollDBReady.Checked = value;
            }
        }

        /// <summary>
        /// The setter goes through the click handler only when the value differs, so the property
        /// page value and the check state change together.
        /// </summary>
        public bool TriggerOutOnDBRdyChecked
        {
            get
            {
                return biTriggerOutOnDBRdy.Checked;
            }
            set
            {
                if (biTriggerOutOnDBRdy.Checked != value)
                {
                    biTriggerOutOnDBRdy_Click(null, null);
                }
            }
        }
        // JIRA 1351 END

        private void biHDTOn_Click(object sender, System.EventArgs e)
        {
            // Every command in this group acts on JTagLib.Current.AllCPUs, the mask of all CPUs.
            JTagOperation.EnterHDTDebugModeAll();
        }

        private void biHDTOff_Click(object sender, System.EventArgs e)
        {
            JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME);
        }

        private void biExitrIP_Click(object sender, System.EventArgs e)
        {
            JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_IP);
        }

        private void biExitHDTResume_Click(object sender, System.EventArgs e)
        {
            // Before RESUME_IP, the value 65536 (bit 16) is set through Register.SetBits in the
            // register with ID "10000000008" on every core of every node.
            foreach (Node node in Platform.Current.NodeList)
            {
                foreach (Core core in node.Cores)
                {
                    Register.SetBits(core.RegisterArray.RegByID("10000000008"), 65536ul);
                }
            }

            JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_IP);
        }

        private void biHDTReset_Click(object sender, System.EventArgs e)
        {
            // Reset, INIT, SMI and RSM resumes each require an OK confirmation; Cancel sends
            // nothing.
            if (MessageBox.Show("Resume Operation at Hardware Reset?", "HDT Reset Confirmation", MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.OK)
            {
                JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_RESET);
            }
        }

        private void biHDTInit_Click(object sender, System.EventArgs e)
        {
            if (MessageBox.Show("Resume Operation at INIT?", "HDT Init Confirmation", MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.OK)
            {
                JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_INIT);
            }
        }

        private void biHDTSMI_Click(object sender, System.EventArgs e)
        {
            if (MessageBox.Show("Resume Operation with SMI?", "HDT SMI Confirmation", MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.OK)
            {
                JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_SMI);
            }
        }

        private void biHDTRSM_Click(object sender, System.EventArgs e)
        {
            if (MessageBox.Show("Resume Operation with RSM?", "HDT RSM Confirmation", MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.OK)
            {
                JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.RESUME_RSM);
            }
        }

        private void biLBR1_Click(object sender, System.EventArgs e)
        {
            // The three toggles below follow the same pattern: flip the check, copy it into the
            // static JTagOperation flag used on resume, and store it under "Tool Bar Buttons" so
            // it is restored at the next start.
            biLBR1.Checked = !biLBR1.Checked;
            JTagOperation.DebugCtlMSR_LBR1 = biLBR1.Checked;
            HDTProperties.PropertyPage.SetBool("Tool Bar Buttons", "Set LBR=1", biLBR1.Checked);
        }

        private void biSetTF_Click(object sender, System.EventArgs e)
        {
            biSetTF.Checked = !biSetTF.Checked;
            JTagOperation.RFlagsTF = biSetTF.Checked;
            HDTProperties.PropertyPage.SetBool("Tool Bar Buttons", "Set TF=1", biSetTF.Checked);
        }

        private void biBPS0_Click(object sender, System.EventArgs e)
        {
            biBPS0.Checked = !biBPS0.Checked;
            JTagOperation.ResetBPStatus = biBPS0.Checked;
            HDTProperties.PropertyPage.SetBool("Tool Bar Buttons", "Set BPS=0", biBPS0.Checked);
        }

        private void biDisableBIST_Click(object sender, System.EventArgs e)
        {
            biDisableBIST.Checked = !biDisableBIST.Checked;
            JTagOperation.DisableBISTFlag = biDisableBIST.Checked;
            HDTProperties.PropertyPage.SetBool("Tool Bar Buttons", "Disable BIST", biDisableBIST.Checked);
        }

        private void biSingleStep_Click(object sender, System.EventArgs e)
        {
            JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.SINGLE_STEP);
        }

        private void SingleStepCoreClick(object sender, System.EventArgs e)
        {
            // Sends a single step for each checked item: a Core in Tag uses its CoreMask, and the
            // "All" item, which has no Tag, uses all CPUs.
            foreach (BarItem bi in biNodeCoreSingleStep.Items)
            {
                if (bi.Checked)
                {
                    if (bi.Tag is Core)
                    {
                        JTagOperation.MiscFunction((bi.Tag as Core).CoreMask, MISC_FUNCTION.SINGLE_STEP);
                    }
                    else //if it's a "all" menu item, send single step to all cores
                    {
                        JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.SINGLE_STEP);
                    }
                }
            }
        }

        private void SetupSingleStepCore(object sender, System.EventArgs e)
        {
            // Gives the dropdown radio behavior. The handler is unsubscribed while the two
            // properties are written, because after the first write the node is new but the core
            // is old, and OnPropertyChanged would look up the wrong item. Node and core are read
            // as single characters from fixed positions: "Node 1, Core 3" gives "1" and "3".
            foreach (BarItem bi in biNodeCoreSingleStep.Items)
            {
                bi.Checked = false;
            }

            Syncfusion.Windows.Forms.Tools.XPMenus.BarItem item = sender as Syncfusion.Windows.Forms.Tools.XPMenus.BarItem;

            item.Checked = true;

            PropertyPage.OnPropertyChanged -= this.OnPropertyChanged;

            if (item.Text == "All")
            {
                HDTProperties.PropertyPage.SetString("Tool Bar Buttons", "Single Step Node", "All");
                HDTProperties.PropertyPage.SetString("Tool Bar Buttons", "Single Step Core", "All");
            }
            else
            {
                HDTProperties.PropertyPage.SetString("Tool Bar Buttons", "Single Step Node", item.Text.Substring(5, 1));
                HDTProperties.PropertyPage.SetString("Tool Bar Buttons", "Single Step Core", item.Text.Substring(13, 1));
            }

            PropertyPage.OnPropertyChanged += this.OnPropertyChanged;

            biNodeCoreSingleStep.Tooltip = "Single Step " + item.Text;
        }

        private void biStepTransfer_Click(object sender, System.EventArgs e)
        {
            // Before the single step, every core gets the three register bits named in the
            // comments below; the existing comments name what each bit is.
            foreach (Node node in Platform.Current.NodeList)
            {
                foreach (Core core in node.Cores)
                {
                    //Set DebugCtl.LBRI=1
                    Register.SetBits(core.RegisterArray.RegByID("300000001D9"), 2ul);
                    //Set Dr7.GE=1.
                    Register.SetBits(core.RegisterArray.RegByID("10000000008"), 256ul);
                    //Set Dcr.SST=1
                    Register.SetBits(core.RegisterArray.RegByID("300C001100A"), 1ul);
                }
            }

            JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.SINGLE_STEP);
        }

        private void biFlushCache_Click(object sender, System.EventArgs e)
        {
            JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.WBINVD);
        }

        private void biFlushTLB_Click(object sender, System.EventArgs e)
        {
            JTagOperation.MiscFunction(JTagLib.Current.AllCPUs, MISC_FUNCTION.FLUSH_TLB);
        }

        private void biResetTAP_Click(object sender, System.EventArgs e)
        {
            // TAP reset needs an OK confirmation.
            DialogResult result = System.Windows.Forms.MessageBox.Show("Reset Target TAP?", "Reset TAP Confirmation", MessageBoxButtons.OKCancel);
            if (result == DialogResult.OK)
            {
                JTagOperation.ResetTAP();
            }
        }

        private void biDBReqAssert_Click(object sender, System.EventArgs e)
        {
            JTagOperation.AssertDBReqAll(true);
        }

        private void biDBReqDeAssert_Click(object sender, System.EventArgs e)
        {
            JTagOperation.AssertDBReqAll(false);
        }

        private void biToggleDBReq_Click(object sender, System.EventArgs e)
        {
            // Assert then deassert, back to back, gives a DBReq pulse.
            JTagOperation.AssertDBReqAll(true);
            JTagOperation.AssertDBReqAll(false);
        }

        private void biDBReady_Click(object sender, System.EventArgs e)
        {
            JTagOperation.IsDBReadyAssertedAll();
        }

        private void biPollDBReady_Click(object sender, System.EventArgs e)
        {
            // After toggling and storing the setting, a newly checked button starts polling at
            // once when not every DBReady is asserted, as if an ALL_LOW change had arrived.
            biPollDBReady.Checked = !biPollDBReady.Checked;
            HDTProperties.PropertyPage.SetBool("Tool Bar Buttons", "Poll DBReady", biPollDBReady.Checked);
            if ((biPollDBReady.Checked) && (!JTagOperation.IsDBReadyAssertedAll()))
            {
                OnDBReadyAssertedAll(DBReadyState.ALL_LOW);
            }
        }

        private void biRefreshAll_Click(object sender, System.EventArgs e)
        {
            // Only features whose controller reports RefreshEnabled are re-read; the others keep
            // their current values.
            System.Collections.IEnumerator myEnumerator = dockingManager.Controls;

            while (myEnumerator.MoveNext())
            {
                if ((myEnumerator.Current is System.Windows.Forms.Form) && (myEnumerator.Current is IHDTFeatureController) && ((IHDTFeatureController)myEnumerator.Current).HDTFeatureController.RefreshEnabled)
                {
                    ((IHDTFeatureController)myEnumerator.Current).HDTFeatureController.ReadClickAction();
                }
            }
        }


        private void biPrintPreview_Click(object sender, System.EventArgs e)
        {
            IHDTForm form = GetActiveFeature();
            try
            {
                if ((form != null) && (form is IHDTPrintable))
                {
                    PrintDocument doc = (form as IHDTPrintable).GetPrintDocument();
                    if (doc != null)
                    {
                        PrintPreviewDialog ppd = new PrintPreviewDialog();
                        ppd.Document = doc;
                        ppd.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "An error occurred attempting to preview the feature - " + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.log.Warn(ex.ToString());
            }
        }

        private void biStatusInfo_Click(object sender, System.EventArgs e)
        {
            // The status panel is shown or hidden rather than closed, so the same control is
            // reused.
            if (dockingManager.GetDockVisibility(m_statusInfo))
            {
                dockingManager.SetDockVisibility(m_statusInfo, false);
            }
            else
            {
                dockingManager.SetDockVisibility(m_statusInfo, true);
            }
        }

        private void barItemHelp_About_Click(object sender, System.EventArgs e)
        {
            FrmAboutDlgWnd frmAbout = new FrmAboutDlgWnd();
            frmAbout.ShowDialog();
        }

        private void biHelp_Contents_Click(object sender, System.EventArgs e)
        {
            // The help file is expected next to the executable. A viewer is started only when none
            // exists or the last one exited; a start failure shows the path so the file can be
            // opened by hand.
            string onlineHelpPath = System.Windows.Forms.Application.StartupPath + "\\HDT-7GEN.chm";

            try
            {
                if ((m_onlineHelpProc == null) || m_onlineHelpProc.HasExited)
                {
                    m_onlineHelpProc = System.Diagnostics.Process.Start(onlineHelpPath);
                }
            }
            catch (System.Exception)
            {
                MessageBox.Show("HDT was unable to open the document." + Environment.NewLine +
                    "To manually open the document please navigate to: " + Environment.NewLine +
                    onlineHelpPath, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void dockingManager_DockContextMenu(object sender, DockContextMenuEventArgs arg)
        {
            // The docking manager's own Hide item is hidden, because hiding a feature closes and
            // disposes it in DockVisibilityChanged.
            foreach (BarItem item in arg.ContextMenu.ParentBarItem.Items)
            {
                if (item.Text == "&Hide")
                {
                    item.Visible = false;
                }
            }
            // For non-console features, Rename and Close Window are inserted at position 3, once
            // per context menu. biRename.Tag is set to the clicked window's text so both commands
            // act on that window instead of the active one.
            if ((arg.Owner is IHDTForm) && ((arg.Owner as IHDTForm).FormData != null) && (!((IHDTForm)arg.Owner).FormData.feature.Equals(FeatureNames.ScriptConsoleForm)))
            {
                biRename.Text = "Re&name " + (arg.Owner as IHDTForm).FormData.formName;
                biRename.Enabled = true;
                biRename.Tag = arg.Owner.Text;

                if (!arg.ContextMenu.ParentBarItem.Items.Contains(biRename))
                {
                    arg.ContextMenu.ParentBarItem.Items.Insert(3, biRename);
                    arg.ContextMenu.ParentBarItem.Items.Insert(3, biCloseWindow);
                    arg.ContextMenu.ParentBarItem.SeparatorIndices.Add(3);
                }
            }
        }

        private void biRename_Click(object sender, System.EventArgs e)
        {
            IHDTForm form = null;

            // A Tag set by the dock context menu selects that window; otherwise the active feature
            // is renamed. The dock label, Windows-menu entry, form and parent are all renamed, and
            // the Tag is cleared at the end so the next rename from the File menu uses the active
            // feature.
            if ((biRename.Tag != null) && ((string)biRename.Tag != string.Empty))
                form = (IHDTForm)GetFeatureWindow((string)biRename.Tag);
            else
                form = GetActiveFeature();

            if ((form != null) && (form.FormData != null) && !(form.FormData.feature.Equals(FeatureNames.ScriptConsoleForm)))
            {
                FrmRename frm = new FrmRename(((Form)form).Text);
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    dockingManager.SetDockLabel((Form)form, frm.NewName);
                    RenameWindowsListEntry(((System.Windows.Forms.Control)form).Text, frm.NewName);
                    ((System.Windows.Forms.Control)form).Text = frm.NewName;
                    ((System.Windows.Forms.Control)form).Name = frm.NewName;
                    ((System.Windows.Forms.Control)form).Parent.Name = frm.NewName;
                    ((System.Windows.Forms.Control)form).Parent.Text = frm.NewName;
                }
            }
            biRename.Tag = null;
        }

        private void biNewHorizontalTabGroup_Click(object sender, System.EventArgs e)
        {
            tabbedMDIManager.CreateNewHorizontalGroup();
        }

        private void biNewVerticalTabGroup_Click(object sender, System.EventArgs e)
        {
            tabbedMDIManager.CreateNewVerticalGroup();
        }

        private void biMoveToPrevTabGroup_Click(object sender, System.EventArgs e)
        {
            tabbedMDIManager.MoveToPreviousTabGroup();
        }

        private void biMoveToNextTabGroup_Click(object sender, System.EventArgs e)
        {
            tabbedMDIManager.MoveToNextTabGroup();
        }

        private void biCloseAllFeatures_Click(object sender, System.EventArgs e)
        {
            CloseAllFeatures();
        }

        private void CloseAllFeatures()
        {
            // Docked Forms are collected first, excluding the script console, because closing
            // changes dockingManager.Controls. Every docked Form is cast to IHDTForm. Each one
            // loses its docking and its Windows-menu entry before it is closed.
            System.Collections.IEnumerator myEnumerator = dockingManager.Controls;

            ArrayList controlsToRemove = new ArrayList();

            while (myEnumerator.MoveNext())
            {
                if ((myEnumerator.Current is System.Windows.Forms.Form) && (!((IHDTForm)myEnumerator.Current).FormData.feature.Equals(FeatureNames.ScriptConsoleForm)))
                {
                    controlsToRemove.Add(myEnumerator.Current as System.Windows.Forms.Form);
                }
            }

            foreach (System.Windows.Forms.Form f in controlsToRemove)
            {
                dockingManager.SetEnableDocking(f, false);
                RemoveFromWindowsList(f.Text);
                f.Close();

            }
            GC.Collect();

        }

        private void biRestoreLayout_Click(object sender, System.EventArgs e)
        {
            // This check decides in WndProc whether the layout is saved as default.hdtcfg on exit
            // or whether that file is deleted.
            biRestoreLayout.Checked = !biRestoreLayout.Checked;
        }

        private void pbWindows_Popup(object sender, System.EventArgs e)
        {
            // Tab-group commands are shown only when the tabbed MDI manager can perform them in
            // the current arrangement, and the active feature's Windows entry is checked.
            biMoveToNextTabGroup.Visible = tabbedMDIManager.CanMoveToNextTabGroup();
            biMoveToPrevTabGroup.Visible = tabbedMDIManager.CanMoveToPreviousTabGroup();
            biNewHorizontalTabGroup.Visible = tabbedMDIManager.CanCreateNewHorizontalGroup();
            biNewVerticalTabGroup.Visible = tabbedMDIManager.CanCreateNewVerticalGroup();

            IHDTForm form = GetActiveFeature();
            if (form != null)
            {
                System.Collections.IEnumerator myEnumerator = pbWindows.Items.GetEnumerator();

                ArrayList bisTemp = new ArrayList();
                while (myEnumerator.MoveNext())
                {
                    if (myEnumerator.Current is Syncfusion.Windows.Forms.Tools.XPMenus.BarItem)
                        bisTemp.Add(myEnumerator.Current as Syncfusion.Windows.Forms.Tools.XPMenus.BarItem);
                }

                foreach (Syncfusion.Windows.Forms.Tools.XPMenus.BarItem bi in bisTemp)
                {
                    if (bi.Text == ((System.Windows.Forms.Control)form).Text)
                    {
                        CheckWindowsListItem(bi);
                    }
                }
            }
        }

        private void biConsoleShow_Click(object sender, System.EventArgs e)
        {
            ShowScriptConsole();
        }

        private void biConsoleLoad_Click(object sender, System.EventArgs e)
        {
            // The Script Console commands do nothing until a console form exists, and they expect
            // it to be a FrmScript.
            if (m_scriptConsoleForm != null)
                (m_scriptConsoleForm as LANLETRA.HDT.Features.ScriptConsole.FrmScript).LoadScript();
        }

        private void biConsoleRun_Click(object sender, System.EventArgs e)
        {
            if (m_scriptConsoleForm != null)
                (m_scriptConsoleForm as LANLETRA.HDT.Features.ScriptConsole.FrmScript).RunScript();
        }

        private void biConsoleRecOn_Click(object sender, System.EventArgs e)
        {
            if (m_scriptConsoleForm != null)
                (m_scriptConsoleForm as LANLETRA.HDT.Features.ScriptConsole.FrmScript).StartRecording(null, null);
        }

        private void biConsoleRecOff_Click(object sender, System.EventArgs e)
        {
            if (m_scriptConsoleForm != null)
                (m_scriptConsoleForm as LANLETRA.HDT.Features.ScriptConsole.FrmScript).StopRecording(null, null);
        }

        #region HDT Events

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // On WM_CLOSE, and before the base class raises Closing, which disposes the docked
            // windows, the layout is saved while the windows still exist. The current directory is
            // reset so "default" resolves to default.hdtcfg in the startup folder. When Restore
            // Layout is unchecked, an existing default is deleted so the next start opens empty.
            // Both steps are skipped when startup was aborted.
            const int WM_CLOSE = 0x0010;

            if (m.Msg == WM_CLOSE && !m_stopApplication)
            {
                Directory.SetCurrentDirectory(System.Windows.Forms.Application.StartupPath);

                if (biRestoreLayout.Checked)
                {
                    SaveLayout("default", false);
                }
                else if (File.Exists("default.hdtcfg"))
                {
                    try
                    {
                        File.Delete("default.hdtcfg");
                    }
                    catch (Exception e)
                    {
                        Logger.log.Warn(e.ToString());
                    }
                }
            }
            base.WndProc(ref m);
        }
        #endregion

        #region IHDTApplication Methods



        /// <summary>
        /// Convenience overload that passes an empty object list to InitializeForm.
        /// </summary>
        public System.Windows.Forms.Form CreateFeature(string featureName, bool show)
        {
            ArrayList paramObjects = new ArrayList();
            return CreateFeature(featureName, show, paramObjects);
        }

        public System.Windows.Forms.Form CreateFeature(string featureName, bool show, ArrayList objects)
        {
            // IHDTInitialize features are initialized with the caller's objects after
            // CreateNewFeature, which may already have initialized them with their XML file.
            System.Windows.Forms.Form form = CreateNewFeature(featureName, show);

            if ((form != null) && (form is IHDTInitialize))
            {
                (form as IHDTInitialize).InitializeForm(objects);
            }

            return form;
        }

        private void Logging_Click(object sender, System.EventArgs e)
        {
            // Checks the clicked item and sets the log level matched by its exact menu text; the
            // other items are unchecked the next time pbLogging_Popup runs.
            if (sender is Syncfusion.Windows.Forms.Tools.XPMenus.BarItem)
            {
                Syncfusion.Windows.Forms.Tools.XPMenus.BarItem item = sender as BarItem;
                item.Checked = true;

                if (item.Text == "&Off")
                {
                    Logger.Enable(LogState.OFF);
                }

                if (item.Text == "&Fatal")
                {
                    Logger.Enable(LogState.FATAL);
                }
                if (item.Text == "&Error")
                {
                    Logger.Enable(LogState.ERROR);
                }
                if (item.Text == "&Warn")
                {
                    Logger.Enable(LogState.WARN);
                }
                if (item.Text == "&Info")
                {
                    Logger.Enable(LogState.INFO);
                }
                if (item.Text == "&Debug")
                {
                    Logger.Enable(LogState.DEBUG);
                }
                if (item.Text == "&All")
                {
                    Logger.Enable(LogState.ALL);
                }
            }
        }

        private void pbLogging_Popup(object sender, System.EventArgs e)
        {
            // All items are cleared, and the one matching Logger.EnabledState is checked. An
            // unrecognized state is treated as WARN and also applied to the logger.
            this.biOff.Checked = false;
            this.biFatal.Checked = false;
            this.biError.Checked = false;
            this.biWarn.Checked = false;
            this.biInfo.Checked = false;
            this.biDebug.Checked = false;
            this.biAll.Checked = false;

            switch (Logger.EnabledState)
            {
                case LogState.OFF:
                    this.biOff.Checked = true;
                    break;
                case LogState.FATAL:
                    this.biFatal.Checked = true;
                    break;
                case LogState.ERROR:
                    this.biError.Checked = true;
                    break;
                case LogState.WARN:
                    this.biWarn.Checked = true;
                    break;
                case LogState.INFO:
                    this.biInfo.Checked = true;
                    break;
                case LogState.DEBUG:
                    this.biDebug.Checked = true;
                    break;
                case LogState.ALL:
                    this.biAll.Checked = true;
                    break;
                default:
                    this.biWarn.Checked = true;
                    Logger.Enable(LogState.WARN);
                    break;
            }
        }

        private void biOptions_Click(object sender, System.EventArgs e)
        {
            // A MenuItem sender is the Properties entry from a feature's context menu, so that
            // feature's page opens; the toolbar or menu BarItem passes "" for the general
            // properties.
            string feature = "";
            if (sender is System.Windows.Forms.MenuItem)
            {
                IHDTForm form = GetActiveFeature();
                if (form != null)
                {
                    feature = form.FormData.feature;
                }
            }

            FrmProperty.ShowProperties(feature);
        }

        #endregion

        private void dockingManager_DockControlActivated(object sender, Syncfusion.Windows.Forms.Tools.DockActivationChangedEventArgs arg)
        {
            // When the script console is activated, focus moves into its script window.
            if (arg.Control != null && arg.Control is LANLETRA.HDT.Features.ScriptConsole.FrmScript)
            {
                (arg.Control as LANLETRA.HDT.Features.ScriptConsole.FrmScript).SetFocusOnScriptWindow();
            }
        }

        private void tvFeatureList_MouseDown(object sender, MouseEventArgs e)
        {
            // A right-click selects the node under the cursor. Nodes that have children are
            // groups, so the context menu is removed; leaf features get a freshly built selector
            // menu.
            if ((e.Button == System.Windows.Forms.MouseButtons.Right))
            {

                TreeNode node = tvFeatureList.GetNodeAt(e.X, e.Y);
                if (node != null)
                {
                    tvFeatureList.SelectedNode = node;
                    if (node.GetNodeCount(true) > 0)
                    {
                        tvFeatureList.ContextMenu = null;
                        return;
                    }
                    ShowSelectorMenu(node.Text);
                }
            }
        }

        private void ShowSelectorMenu(string feature)
        {
			// To clear the context menu 
            m_selectorMenu.MenuItems.Clear();

            FeatureInfo f = (FeatureInfo)HDTFeatures.featureList[feature];

			if (f == null)
			{
				return;
			}

            if (f.featureGroup == "Custom")
            {
                MenuItem item = new MenuItem("Delete Feature");
                item.Click += new EventHandler(MenuItem_DeleteCustomFeatureClick);

                m_selectorMenu.MenuItems.Add(item);
                tvFeatureList.ContextMenu = m_selectorMenu;
                return;
            }

            int[] platformArray = Platform.Current.CoresPerNode;
            if (platformArray.Length <= 1 && platformArray[0] <= 1)
            {
                //don't build menus in single node/core configs, see HDT-981
                return;
            }

            switch (f.BaseSelector)
            {
                case SelectorType.CORE_BASED:
                    for (int i = 0; i < platformArray.Length; i++)
                    {
                        MenuItem parentNode = AddMenuItem(m_selectorMenu.MenuItems, "Node " + i);
                        if (platformArray[i] > 1)
                        {
                            for (int j = 0; j < platformArray[i]; j++)
                            {
                                AddMenuItem(parentNode.MenuItems, "Core " + j);
                            }
                            AddMenuItem(parentNode.MenuItems, "All Cores");
                        }
                    }
                    AddMenuItem(m_selectorMenu.MenuItems, "All Nodes");
                    tvFeatureList.ContextMenu = m_selectorMenu;
                    break;

                case SelectorType.NODE_BASED:
                    for (int i = 0; i < platformArray.Length; i++)
                    {
                        AddMenuItem(m_selectorMenu.MenuItems, "Node " + i);
                    }
                    AddMenuItem(m_selectorMenu.MenuItems, "All Node");

                    tvFeatureList.ContextMenu = m_selectorMenu;
                    break;

                default:
                    tvFeatureList.ContextMenu = null;
                    break;
            }
        }

        private MenuItem AddMenuItem(Menu.MenuItemCollection coll, string menuName)
        {
            // Every created item, parents included, is wired to MenuItem_Click, which reads the
            // selection from the item text.
            MenuItem item = new MenuItem(menuName);
            item.Click += new EventHandler(MenuItem_Click);
            coll.Add(item);
            return item;
        }

        private void MenuItem_DeleteCustomFeatureClick(object sender, System.EventArgs e)
        {
            // Deletes CustomFeatures\<name>.xml from the startup folder and removes the tree node,
            // then removes the Custom group node too when the selection is that group and it has
            // no children left.
            string name = tvFeatureList.SelectedNode.Text;
            string filename = System.Windows.Forms.Application.StartupPath + "\\CustomFeatures\\" + name + ".xml";
            System.IO.File.Delete(filename);
            tvFeatureList.SelectedNode.Remove();
            if (tvFeatureList.SelectedNode.Text == "Custom" && tvFeatureList.SelectedNode.Nodes.Count == 0)
            {
                tvFeatureList.SelectedNode.Remove();
            }
        }

        private void MenuItem_Click(object sender, System.EventArgs e)
        {
            // Item text decides the target: "Node 1" gives node 1, core 0; "All Nodes" gives node
            // -1; "Core 1" under "Node 2" gives node 2, core 1; "All Cores" under "Node 0" gives
            // node 0, core -1. For core items, the parent node comes from the submenu that
            // contains the item.
            if (sender is System.Windows.Forms.MenuItem)
            {
                int node = 0;
                int core = 0;
                MenuItem item = sender as MenuItem;
                if (item.Text.IndexOf("Node", 0) != -1)
                {
                    node = GetNodeOrCore(item.Text);
                }
                else if (item.Text.IndexOf("Core", 0) != -1)
                {
                    core = GetNodeOrCore(item.Text);
                    foreach (MenuItem parMenu in m_selectorMenu.MenuItems)
                    {
                        if (parMenu.IsParent)
                        {
                            if (parMenu.MenuItems.Contains(item))
                            {
                                node = GetNodeOrCore(parMenu.Text);
                            }
                        }
                    }
                }
                OpenFeatureForSelectedNodeCore(tvFeatureList.SelectedNode.Text, node, core);
            }
        }

        /// <summary>
        /// Text containing "All" returns -1, meaning every node or core. Otherwise the "Node " or
        /// "Core " prefix is removed and the rest is parsed: "Core 3" gives 3. Text with neither
        /// word returns 0.
        /// </summary>
        private int GetNodeOrCore(string val)
        {
            if (val.IndexOf("Node", 0) != -1)
            {
                if (val.IndexOf("All", 0) != -1)
                {
                    return -1;
                }

                string intVal = val.Replace("Node ", "");
                int j = int.Parse(intVal);
                return j;
            }
            else if (val.IndexOf("Core", 0) != -1)
            {
                if (val.IndexOf("All", 0) != -1)
                {
                    return -1;
                }
                string intVal = val.Replace("Core ", "");
                int j = int.Parse(intVal);
                return j;
            }
            return 0;
        }

        /// <summary>
        /// Opens one window per target. For CORE_BASED features, node -1 on {2, 2} opens four
        /// windows, (0,0), (0,1), (1,0) and (1,1); core -1 opens one per core of the given node.
        /// NODE_BASED features ignore the core and use 0, and any other selector opens a single
        /// window at (0, 0).
        /// </summary>
        private void OpenFeatureForSelectedNodeCore(string featureName, int node, int core)
        {
            if (featureName == string.Empty)
            {
                return;
            }
            FeatureInfo f = (FeatureInfo)HDTFeatures.featureList[featureName];

			if( f == null )
			{
				return;
			}

            int[] platformArray = Platform.Current.CoresPerNode;

            switch (f.BaseSelector) 
            { 
                case SelectorType.CORE_BASED: 
                    if (node == -1)
                    {
                        for (int n = 0; n < platformArray.Length; n++)
                        {
                            for (int c = 0; c < platformArray[n]; c++)
                            {
                                System.Windows.Forms.Form form = CreateNewFeature(featureName, true);
                                if ((form != null) && (form is IHDTFeatureController))
                                {
                                    (form as IHDTFeatureController).HDTFeatureController.SetNodeCore(n, c);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (core == -1)
                        {
                            for (int c = 0; c < platformArray[node]; c++)
                            {
                                System.Windows.Forms.Form form = CreateNewFeature(featureName, true);
                                if ((form != null) && (form is IHDTFeatureController))
                                {
                                    (form as IHDTFeatureController).HDTFeatureController.SetNodeCore(node, c);
                                }
                            }
                        }
                        else
                        {
                            System.Windows.Forms.Form form = CreateNewFeature(featureName, true);
                            if ((form != null) && (form is IHDTFeatureController))
                            {
                                (form as IHDTFeatureController).HDTFeatureController.SetNodeCore(node, core);
                            }
                        }
                    } 
                    break;

                case SelectorType.NODE_BASED:
                    if (node == -1)
                    {
                        for (int n = 0; n < platformArray.Length; n++)
                        {
                            System.Windows.Forms.Form form = CreateNewFeature(featureName, true);
                            if ((form != null) && (form is IHDTFeatureController))
                            {
                                (form as IHDTFeatureController).HDTFeatureController.SetNodeCore(n, 0);
                            }
                        }
                    }
                    else
                    {
                        System.Windows.Forms.Form form = CreateNewFeature(featureName, true);
                        if ((form != null) && (form is IHDTFeatureController))
                        {
                            (form as IHDTFeatureController).HDTFeatureController.SetNodeCore(node, 0);
                        }
                    }
                    break;

                default:
                    System.Windows.Forms.Form formDefault = CreateNewFeature(featureName, true);
                    if ((formDefault != null) && (formDefault is IHDTFeatureController))
                    {
                        (formDefault as IHDTFeatureController).HDTFeatureController.SetNodeCore(0, 0);
                    }
                    break; 
            } 
        }

        #region Copy/Paste
        private void biCopy_Click(object sender, System.EventArgs e)
        {
            /*  HDT-1221
             *  1) Get the IHDTForm of the active window
             *  2) if the ActiveControl of this form is an IHDTCopyPaste, then call the HDTCopy() function
             */
            IHDTForm active = GetActiveFeature();
            // Copy and Paste reach the active feature's focused control only when that control
            // implements IHDTCopyPaste.
            if ((active is Form) && ((active as Form).ActiveControl is IHDTCopyPaste))
            {
                ((active as Form).ActiveControl as IHDTCopyPaste).HDTCopy();
            }
        }

		private void biPaste_Click(object sender, System.EventArgs e)
		{
			/*  HDT-1221
			 *  1) Get the IHDTForm of the active window
			 *  2) if the ActiveControl of this form is an IHDTCopyPaste, then call the HDTPaste() function
			 */
			IHDTForm active = GetActiveFeature();
			if ((active is Form) && ((active as Form).ActiveControl is IHDTCopyPaste))
			{
				((active as Form).ActiveControl as IHDTCopyPaste).HDTPaste();
			}
        }
        #endregion

        private void pbEdit_Popup(object sender, System.EventArgs e)
        {
            // Copy and Paste are enabled only when the focused control is an HDTGridControl, and
            // Find only when the active feature contains at least one visible grid at any depth.
            biCopy.Enabled = false;
            biPaste.Enabled = false;
            biFind.Enabled = false;

            if (GetActiveFeature() as Form != null && (GetActiveFeature() as Form).ActiveControl as HDTGridControl != null)
            {
                biCopy.Enabled = true;
                biPaste.Enabled = true;
            }

            Form form = GetActiveFeature() as Form;
            if (form != null && FindHDTGridControls(form).Count > 0)
            {
                biFind.Enabled = true;
            }
        }

        /// <summary>
        /// Recursive search that collects visible HDTGridControls. It does not look inside a grid,
        /// and an invisible grid is skipped without searching its children.
        /// </summary>
        private ArrayList FindHDTGridControls(Control control)
        {
            ArrayList ls = new ArrayList();
            foreach (Control ctrl in control.Controls)
            {
                if (ctrl as HDTGridControl != null)
                {
                    if (ctrl.Visible)
                    {
                        ls.Add(ctrl);
                    }
                }
                else if (ctrl.Controls.Count > 0)
                {
                    ls.AddRange(FindHDTGridControls(ctrl));
                }
            }
            return ls;
        }

        private void biFind_Click(object sender, System.EventArgs e)
        {
            Form form = GetActiveFeature() as Form;
            if (form != null)
            {
                // A feature's own IHDTFind search takes precedence over the generic grid search
                // dialog.
                if (form is IHDTFind)
                {
                    (form as IHDTFind).HDTFind();
                }
                else
                {
                    ArrayList gcs = FindHDTGridControls(form);
                    FrmGridFind fgf = new FrmGridFind(gcs);
                    fgf.ShowDialog();
                }
            }
        }

        private void biSaveLayoutAndFeatureData_Click(object sender, System.EventArgs e)
        {
            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.Filter = "HDT Layout Files(*.hdtcfg)|*.hdtcfg|All Files(*.*)|*.*";
            DialogResult res = saveFile.ShowDialog();
            if (res == DialogResult.OK)
            {
                // Passing true stores each window's full FormData, so loading the file restores
                // the data as well as the windows.
                SaveLayout(saveFile.FileName, true);
            }
        }

        private void FrmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // close everything and dispose
            System.Collections.IEnumerator myEnumerator = dockingManager.Controls;

            ArrayList controlsToRemove = new ArrayList();

            while (myEnumerator.MoveNext())
            {
                controlsToRemove.Add(myEnumerator.Current);
            }

            foreach (System.Windows.Forms.Control ctrl in controlsToRemove)
            {
                dockingManager.SetEnableDocking(ctrl, false);
                ctrl.Dispose();
            }

            dockingManager.Dispose();

            //kill online help
            if ((m_onlineHelpProc != null) && !m_onlineHelpProc.HasExited)
            {
                m_onlineHelpProc.Kill();
            }

            CleanupTempDirectory(false);
        }

        private void CleanupTempDirectory(bool lockDir)
        {
            try
            {
                // Lock files are named "HDTLockDirectory" plus a new GUID, so each run gets its
                // own name.
                string lockFileName = "HDTLockDirectory";

                string tempDir = Application.StartupPath + "\\Temp";

                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }

                if (Directory.Exists(tempDir))
                {
                    // On shutdown this instance first closes and deletes its own lock; if the
                    // delete fails, the error is logged and the field keeps the closed stream.
                    if ((!lockDir) && (m_lockingFile != null))
                    {
                        m_lockingFile.Close();
                        // Delete the HDTLockDirectory file so HDT can run again
                        try
                        {
                            File.Delete(m_lockingFile.Name);
                            m_lockingFile = null;
                        }
                        catch (Exception ex)	// HDT-1599
                        {
                            Logger.log.Error("Cannot delete the file :" + m_lockingFile.Name, ex);
                        }
                    }

                    string tempHDTLockDirFileName = tempDir + "\\" + lockFileName + System.Guid.NewGuid().ToString();

                    //Delete all other hdt files
                    bool isFileinUse = true;
                    string[] tempDirFiles = Directory.GetFiles(tempDir);
                    // Tries to delete every lock file and stops at the first that cannot be
                    // deleted, because another running instance holds it open with FileShare.None.
                    // Non-lock files are deleted only when every lock was removed, so a running
                    // instance's temp files are never touched. Files that are still in use are
                    // logged and kept.
                    for (int i = 0; i < tempDirFiles.Length && isFileinUse != false; i++)
                    {
                        if (tempDirFiles[i].IndexOf(lockFileName) >= 0)
                        {
                            try
                            {
                                File.Delete(tempDirFiles[i]);
                            }
                            catch
                            {
                                isFileinUse = false;
                            }
                        }
                    }

                    if (isFileinUse)
                    {
                        foreach (string file in tempDirFiles)
                        {
                            if (file.IndexOf(lockFileName) < 0)
                            {
                                try
                                {
                                    File.Delete(file);
                                }
                                catch (IOException ex)
                                {
                                    Logger.log.Error("The file is in use, cannot delete the file :" + file, ex);
                                }
                            }
                        }
                    }

                    // At startup a new lock file is created and held open with no sharing, which
                    // makes later instances skip the cleanup.
                    if (lockDir)
                    {
                        m_lockingFile = new FileStream(tempHDTLockDirFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
                    }
                }
                else
                {
                    Logger.log.Error("ERROR: CANNOT CREATE TEMP DIRECTORY");
                }
            }
            catch (Exception ex)
            {
                Logger.log.Error("Cannot Cleanup Temp Dir", ex);
            }
        }

        private void biCloseWindow_Click(object sender, System.EventArgs e)
        {
            IHDTForm form = null;

            // A Tag set by the dock context menu picks the window to close; otherwise the active
            // feature is closed. The script console is never closed here.
            if ((biRename.Tag != null) && ((string)biRename.Tag != string.Empty))
                form = (IHDTForm)GetFeatureWindow((string)biRename.Tag);
            else
                form = GetActiveFeature();

            if ((form != null) && (form.FormData != null) && !(form.FormData.feature.Equals(FeatureNames.ScriptConsoleForm)) && (form is Form))
            {
                dockingManager.SetEnableDocking((Form)form, false);
                RemoveFromWindowsList(((System.Windows.Forms.Control)form).Text);
                ((Form)form).Close();
                GC.Collect();
            }
        }

        private void biSaveAllToText_Click(object sender, System.EventArgs e)
        {
            try
            {
                SaveFileDialog saveFile = new SaveFileDialog();
                saveFile.Filter = "Text File (*.txt)|*.txt";
                DialogResult res = saveFile.ShowDialog();
                if (res == DialogResult.OK)
                {
                    // Every docked ISaveToText window writes its text in dock order into one file,
                    // each section followed by a line of slashes between blank lines.
                    FileStream strm = new FileStream(saveFile.FileName, FileMode.Create);
                    StreamWriter sw = new StreamWriter(strm);

                    sw.BaseStream.Seek(0, SeekOrigin.End);

                    System.Collections.IEnumerator myEnumerator = dockingManager.Controls;

                    while (myEnumerator.MoveNext())
                    {
                        if (myEnumerator.Current is ISaveToText)
                        {
                            (myEnumerator.Current as ISaveToText).SaveToText(sw);
                            sw.WriteLine();
                            sw.WriteLine("//////////////////////////////////////////////////////////////////////////////");
                            sw.WriteLine();
                        }
                    }

                    sw.Flush();
                    strm.Close();
                }
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.Message, "Save Error");
            }
        }

        private void biHDTOnCPUReset_Click(object sender, System.EventArgs e)
        {
            // Toggles the stored property rather than the button state, then copies the new value
            // into the check.
            bool val = !HDTProperties.PropertyPage.GetBool("General", "Enter HDT on CPU Reset");
            HDTProperties.PropertyPage.SetBool("General", "Enter HDT on CPU Reset", val);
            biHDTOnCPUReset.Checked = val;
        }

        private void OnPropertyChanged(PropertyPageArgs e)
        {
            // Applies changed properties to the UI and to the JTagOperation flags: check states
            // for the General and Tool Bar Buttons settings, the PCI register CPU mask for "IO
            // Access Node" (core 0 of the chosen node), and DBReady polling when "Poll DBReady"
            // becomes checked.
            if (e.Feature == "General")
            {
                if (e.Property.Name == "Enter HDT on CPU Reset")
                {
                    biHDTOnCPUReset.Checked = HDTProperties.PropertyPage.GetBool("General", "Enter HDT on CPU Reset");
                }
                else if (e.Property.Name == "Trigger Out on DBRdy")
                {
                    biTriggerOutOnDBRdy.Checked = HDTProperties.PropertyPage.GetBool("General", "Trigger Out on DBRdy");
                }
                else if (e.Property.Name == "IO Access Node")
                {
                    PCIRegister.m_CpuMask = JTagLib.Current.GetCpuMask(HDTProperties.PropertyPage.GetNode("General", "IO Access Node"), 0);
                }
            }
            else if (e.Feature == "Tool Bar Buttons")
            {
                if (e.Property.Name == "Set LBR=1")
                {
                    biLBR1.Checked = HDTProperties.PropertyPage.GetBool("Tool Bar Buttons", "Set LBR=1");
                    JTagOperation.DebugCtlMSR_LBR1 = biLBR1.Checked;
                }
                else if (e.Property.Name == "Set BPS=0")
                {
                    biBPS0.Checked = HDTProperties.PropertyPage.GetBool("Tool Bar Buttons", "Set BPS=0");
                    JTagOperation.ResetBPStatus = biBPS0.Checked;
                }
                else if (e.Property.Name == "Disable BIST")
                {
                    biDisableBIST.Checked = HDTProperties.PropertyPage.GetBool("Tool Bar Buttons", "Disable BIST");
                    JTagOperation.DisableBISTFlag = biDisableBIST.Checked;
                }
                else if (e.Property.Name == "Poll DBReady")
                {
                    biPollDBReady.Checked = HDTProperties.PropertyPage.GetBool("Tool Bar Buttons", "Poll DBReady");
                    if ((biPollDBReady.Checked) && (!JTagOperation.IsDBReadyAssertedAll()))
                    {
                        OnDBReadyAssertedAll(DBReadyState.ALL_LOW);
                    }
                }
                else if (e.Property.Name == "Set TF=1")
                {
                    biSetTF.Checked = HDTProperties.PropertyPage.GetBool("Tool Bar Buttons", "Set TF=1");
                    JTagOperation.RFlagsTF = biSetTF.Checked;
                }
                else if (e.Property.Name == "Single Step Node" || e.Property.Name == "Single Step Core")
                {
                    string node = HDTProperties.PropertyPage.GetString("Tool Bar Buttons", "Single Step Node");
                    string core = HDTProperties.PropertyPage.GetString("Tool Bar Buttons", "Single Step Core");

                    // Resolves the saved node and core into dropdown text, keeping "Node 0, Core
                    // 0" when the pair does not exist on this target. With {2, 2}, node "1" and
                    // core "5" stay "Node 0, Core 0". Only the item with matching text is checked.
                    string searchItem = "Node 0, Core 0";
                    if (node == "All" || core == "All")
                    {
                        searchItem = "All";
                    }
                    else
                    {
                        Platform platform = Platform.Current;
                        for (int n = 0; n < platform.CoresPerNode.Length; n++)
                        {
                            if (node == n.ToString())
                            {
                                for (int c = 0; c < platform.CoresPerNode[n]; c++)
                                {
                                    if (core == c.ToString())
                                    {
                                        searchItem = "Node " + node + ", Core " + core;
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }

                    foreach (BarItem bi in biNodeCoreSingleStep.Items)
                    {
                        bi.Checked = false;
                        if (bi.Text == searchItem)
                        {
                            bi.Checked = true;
                            biNodeCoreSingleStep.Tooltip = "Single Step " + bi.Text;
                        }
                    }
                }
            }
        }

        #region Save Layout
        public FeatureRoot GetFeatureRoot(string featureName)
        {
            // Reads the "FeatureList" config section and stops at the first member with the given
            // name. Only CustomRegisters gets Data: a copy of that member with an empty feature
            // name and group "Custom". Any other name, found or not, returns a FeatureRoot whose
            // Data is not set.
            FeatureRoot fr = new FeatureRoot();
            SelectionFeatureListConfigMembers sflcm = null;

            SelectionFeatureListConfigSection section =
                (SelectionFeatureListConfigSection)ConfigurationSettings.GetConfig("FeatureList");
            foreach (SelectionFeatureListConfigMembers member in section.featuresAL)
            {
                if (member.FeatureName == featureName)
                {
                    if (featureName != FeatureNames.CustomRegisters)
                    {
                        break;
                    }

                    sflcm = new SelectionFeatureListConfigMembers();
                    sflcm.Assembly = member.Assembly;
                    sflcm.ControllerName = member.ControllerName;
                    sflcm.FeatureName = "";
                    sflcm.FormName = member.FormName;
                    sflcm.GroupName = "Custom";
                    sflcm.Guid = member.Guid;
                    sflcm.HighKeyRevision = member.HighKeyRevision;
                    sflcm.ImageIndex = member.ImageIndex;
                    sflcm.LowKeyRevision = member.LowKeyRevision;
                    sflcm.Selector = member.Selector;
                    fr.Data = sflcm;
                    break;
                }
            }
            return fr;
        }
        #endregion

        private void biTriggerOutOnDBRdy_Click(object sender, System.EventArgs e)
        {
            // Same pattern as the CPU-reset toggle: the stored property is inverted and the check
            // follows it.
            bool val = !HDTProperties.PropertyPage.GetBool("General", "Trigger Out on DBRdy");
            HDTProperties.PropertyPage.SetBool("General", "Trigger Out on DBRdy", val);
            biTriggerOutOnDBRdy.Checked = val;
        }

        protected void InitToolbarProperties()
        {
            // Each saved toggle sets both its button and the JTagOperation flag used when
            // resuming.
            biLBR1.Checked = HDTProperties.PropertyPage.GetBool("Tool Bar Buttons", "Set LBR=1");
            JTagOperation.DebugCtlMSR_LBR1 = biLBR1.Checked;
            biBPS0.Checked = HDTProperties.PropertyPage.GetBool("Tool Bar Buttons", "Set BPS=0");
            JTagOperation.ResetBPStatus = biBPS0.Checked;
            biDisableBIST.Checked = HDTProperties.PropertyPage.GetBool("Tool Bar Buttons", "Disable BIST");
            JTagOperation.DisableBISTFlag = biDisableBIST.Checked;
            biSetTF.Checked = HDTProperties.PropertyPage.GetBool("Tool Bar Buttons", "Set TF=1");
            JTagOperation.RFlagsTF = biSetTF.Checked;
        }

        private void biSetNodeCore_Click(object sender, EventArgs e)
        {
            // After OK, every open feature whose controller shows a node or core selector is
            // switched to the chosen node and core. Update repaints the window before the wait
            // cursor appears.
            FrmNodeCoreSelect frmNodeCoreSelect = new FrmNodeCoreSelect();
            frmNodeCoreSelect.ShowDialog();

            if (frmNodeCoreSelect.DialogResult == DialogResult.OK)
            {
                this.Update();
                this.Cursor = Cursors.WaitCursor;
                System.Collections.IEnumerator myEnumerator = dockingManager.Controls;
                while (myEnumerator.MoveNext())
                {
                    if ((myEnumerator.Current is IHDTForm) && (myEnumerator.Current is IHDTFeatureController))
                    {
                        IHDTFeatureController featureController = myEnumerator.Current as IHDTFeatureController;
                        if (featureController.HDTFeatureController.NodesVisible || featureController.HDTFeatureController.CoresVisible)
                        {
                            featureController.HDTFeatureController.SetNodeCore(frmNodeCoreSelect.SelectedNode, frmNodeCoreSelect.SelectedCore);
                        }
                    }
                }
                this.Cursor = Cursors.Default;
            }
        }
    }
}
    #endregion
