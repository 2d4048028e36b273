using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime;
using System.ServiceModel;

using System.Threading;
using System.Windows.Forms;
using IAStorCommon;
using IAStorDataMgrSvcInterfaces;
using IAStorIcon.L10N;
using IAStorIcon.Properties;
using IAStorUtil;
using IAStorUtil.DebugLogs;
using IAStorUtil.Events;
using Preferences = IAStorUtil.Preferences;

namespace IAStorIcon
{
    /// <summary>
    /// StorageIcon is the main application class for the storage tray icon.
    /// </summary>
    public class StorageIcon : IDisposable
    {
        #region Members

        /// <summary>
        /// This notify icon will sit on the taskbar and allow the user to launch the UI.
        /// </summary>
        private NotifyIcon mIcon = new NotifyIcon();

        /// <summary>
        /// A flag indicating if a server platform is in use.
        /// </summary>
        private bool mServerPlatform;

        /// <summary>
        /// Context menu for right-click operations.
        /// </summary>
        private ContextMenuStrip mMenu = new ContextMenuStrip();

        /// <summary>
        /// Menu title for showing the platform.
        /// </summary>
        private ToolStripLabel mMenuTitle = new ToolStripLabel();

        /// <summary>
        /// Simple menu seperator.
        /// </summary>
        private ToolStripSeparator mMenuSeparator = new ToolStripSeparator();

        /// <summary>
        /// Menu option for showing error notifications.
        /// </summary>
        private ToolStripMenuItem mMenuShowError = new ToolStripMenuItem();

        /// <summary>
        /// Menu option for showing warning notifications.
        /// </summary>
        private ToolStripMenuItem mMenuShowWarning = new ToolStripMenuItem();

        /// <summary>
        /// Menu option for showing info notifications.
        /// </summary>
        private ToolStripMenuItem mMenuShowInfo = new ToolStripMenuItem();

        /// <summary>
        /// Menu option for opening the UI console.
        /// </summary>
        private ToolStripMenuItem mOpenUIConsole = new ToolStripMenuItem();

        /// <summary>
        /// Menu option for closing the Tray Icon (Debug only).
        /// </summary>
        private ToolStripMenuItem mMenuCloseIcon = new ToolStripMenuItem();

        /// <summary>
        /// Serivce proxy for communication with the storage service.
        /// </summary>
        private static DataMgrSvcConnectionProxy mServerProxy;

        /// <summary>
        /// Serivce event handler for incomming messages from the storage service.
        /// </summary>
        private static PublisherClient mPublisherClient;

        /// <summary>
        /// Flag indicating if TrayIcon is stopping.
        /// </summary>
        private bool _storageIconStopping;

        /// <summary>
        /// File watcher to allow for reloading Prefernces.
        /// </summary>
        private FileSystemWatcher _watcher;

        /// <summary>
        /// Cached copies of the settings required by this class.
        /// </summary>
        private Preferences.TrayIconSettings mSettings;

        /// <summary>
        /// This is the balloon queue that pipes out the balloon info popups.
        /// </summary>
        private BalloonQueue mBalloonQueue;

        /// <summary>
        /// Lock used when trying to subscribe.
        /// </summary>
        private readonly object mSubscribeLock = new object();

        /// <summary>
        /// Lock used when stopping and unsubscribing.
        /// </summary>
        private readonly object mStopLock = new object();

        /// <summary>
        /// Flag used to determine if trying to subscribe.
        /// </summary>
        private static bool mTryingSubscription;

        #endregion

        #region Constructor

        /// <summary>
        /// Construct an instance of StorageIcon
        /// </summary>
        public StorageIcon()
        { 
            //Create the service and setup the event handlers.
            setUpService();
            
            //Construct the user interface (notify icon with right-click context menu).
            ConstructIconUI();

            // The icon is made visible here before Start runs; Start then sets Visible from the
            // ShowIcon preference, so a hidden-icon preference only takes effect once Start is
            // called.
            mIcon.Visible = true;
        }

        //This properly disposes of the WCF components.
        public void Dispose()
        {
            // Passing true releases the menu, icon, watcher and service proxy; the finalizer
            // passes false and touches none of them.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
        #region IAStorIcon Initialization

        /// <summary>
        /// Settings must be loaded before createContextMenu, which reads ShowError, ShowWarning and
        /// ShowInfo from mSettings to set the initial check marks.
        /// </summary>
        private void ConstructIconUI()
        {
            //Setup the context menu.
            mSettings = Preferences.TrayIconSettings.Create();
            // createContextMenu also attaches the click handlers, so the menu is live as soon as
            // this returns.
            createContextMenu();

            //Create our balloon queue.
            mBalloonQueue = new BalloonQueue(mIcon);

            //File watcher update remote UI state change(i,e preferences)
            FileWatcher();

            // The custom renderer redraws check marks in high-contrast mode.
            mMenu.Renderer = new MyRenderer();
        }



        #endregion

        #region Service Logic
      
        /// <summary>
        /// The proxy and publisher are static, so every call replaces the shared instances; the old
        /// channel's handlers must be detached first, as tearDownService does, or a stale channel
        /// could still trigger a reconnect.
        /// </summary>
        private void setUpService()
        {
            mPublisherClient = new PublisherClient();
            mPublisherClient.MessageEventHandler += mPublisherClient_MessageEventHandler;
            // The publisher client is passed to the proxy as the callback target, so it must exist
            // and have its handler attached before the proxy is built.
            mServerProxy = new DataMgrSvcConnectionProxy(mPublisherClient);
            mServerProxy.InnerDuplexChannel.Faulted += Channel_ClosedOrFaulted;
            mServerProxy.InnerDuplexChannel.Closed += Channel_ClosedOrFaulted;
        }

        /// <summary>
        /// This only detaches event handlers; it neither closes nor disposes the proxy, so the old
        /// channel is left to its own state.
        /// </summary>
        private void tearDownService()
        {
            if (mPublisherClient != null)
            {
                mPublisherClient.MessageEventHandler -= mPublisherClient_MessageEventHandler;
            }
            if (mServerProxy != null)
            {
                // Detaching Closed and Faulted here keeps the replaced channel from calling
                // Channel_ClosedOrFaulted and starting a second reconnect loop.
                mServerProxy.InnerDuplexChannel.Faulted -= Channel_ClosedOrFaulted;
                mServerProxy.InnerDuplexChannel.Closed -= Channel_ClosedOrFaulted;
            }
        }

  
        /// <summary>
        /// Returns at once once Stop has begun, so a channel closed during shutdown does not start
        /// a new reconnect loop.
        /// </summary>
        private void trySubscription()
        {
            if (_storageIconStopping)
                return;
            // The reconnect loop runs on a pool thread so the UI thread is not blocked while the
            // service is down; it sets icon and menu text on mMenu's thread, because Mono redraws
            // the icon there and fails when the icon changes under it.
            // Set before the loop is queued and checked under mSubscribeLock by
            // Channel_ClosedOrFaulted, so faults raised before or while this loop runs do not
            // queue another loop.
            mTryingSubscription = true;
            ThreadPool.QueueUserWorkItem(o =>
            {
                                bool tryRequired = true;
                                // Stop ends the loop, so no proxy is built or subscribed after it.
                                while (tryRequired && !_storageIconStopping)
                                {
                                    try
                                    {
                                        // Each attempt releases the old proxy and rebuilds it from
                                        // scratch, because a faulted WCF channel cannot be reopened.
                                        tearDownService();
                                        mServerProxy.Abort();

                                        setUpService();

                                        //Display offline.
                                        mIcon.Text = ServiceNotRunningString;

                                        // A false return means the service refused or is not
                                        // ready; the loop waits 5 seconds and tries again with a
                                        // fresh proxy.
                                        if (!mServerProxy.Subscribe())
                                        {
                                            tryRequired = true;
                                            Thread.Sleep(5000);
                                        }
                                        else
                                        {
                                            //Get the platform type.
                                            mServerPlatform = mServerProxy.GetServerBit();

                                            mMenu.Invoke((MethodInvoker)delegate
                                            {
                                                mMenuTitle.Text = PlatformString;

                                                mIcon.Text = PlatformString;
                                                mIcon.Icon = mNormalIcon;
                                                tryRequired = false;

                                                //Get the system state using the full request message and 
                                                //display the balloon.
                                                PublishOnlineState();
                                            });
                                        }

                                        //Mostly used for debugging:
                                        //Read the platform override flag from the .config file.
                                        string platformOverride = System.Configuration.ConfigurationManager.AppSettings["platform"];
                                        // A non-empty "platform" app setting overrides what the
                                        // service reported; any value other than "server" selects
                                        // the non-server platform. It applies only once subscribed,
                                        // so a failed attempt keeps showing the service as down.
                                        if (!tryRequired && !String.IsNullOrEmpty(platformOverride))
                                        {
                                            mMenu.Invoke((MethodInvoker)delegate
                                            {
                                                mServerPlatform = platformOverride.Equals("server");
                                                mMenuTitle.Text = PlatformString;

                                                mIcon.Text = PlatformString;
                                                mIcon.Icon = mNormalIcon;
                                            });
                                        }


                                    }
                                    catch (CommunicationException)
                                    {
                                        // The exception is swallowed so the loop can retry after
                                        // the same 5 second wait.
                                        tryRequired = true;
                                        Thread.Sleep(5000);
                                    }
                                }
                                mTryingSubscription = false;
            });
        }

        /// <summary>
        /// Sets the icon to match the current storage state and posts the logon balloon, if the
        /// factory returns one, subject to the notification filters.
        /// </summary>
        private void PublishOnlineState()
        {
            SystemStateType state = mServerProxy.GetSystemState();

            //L10N
            var newBallon = BalloonInfoFactory.GetLogOnBalloonInfo(state);
            // This mapping must stay in step with the one in mPublisherClient_MessageEventHandler;
            // any state not listed shows the no-service icon.
            switch (state)
            {
                case SystemStateType.CriticalStorage:
                    mIcon.Icon = mErrorIcon;
                    break;
                case SystemStateType.NonCriticalStorage:
                case SystemStateType.DedupeExpired:
                    mIcon.Icon = mWarningIcon;
                    break;
                case SystemStateType.StorageBusy:
                    mIcon.Icon = mBusyIcon;
                    break;

                // Unsupported and PostFailure deliberately share the normal icon.
                case SystemStateType.Normal:
                case SystemStateType.Unsupported:
                case SystemStateType.PostFailure:
                    mIcon.Icon = mNormalIcon;
                    break;

                default:
                    mIcon.Icon = mNoServiceWarningIcon;
                    break;
            }

            if (newBallon != null)
            {
                postBalloon(newBallon);
            }
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Raised on WCF threads when the channel closes or faults; the lock serialises the test of
        /// mTryingSubscription so only one reconnect loop is started.
        /// </summary>
        private void Channel_ClosedOrFaulted(object sender, EventArgs e)
        {
            lock (mSubscribeLock)
            {
                //If another thread isn't trying to re-subscribe to the service...
                if (!mTryingSubscription)
                {
                    //We have lost the connection.  Try to reconnect.
                    mIcon.Text = PlatformString;
                    // Shows the no-service icon until the reconnect loop brings the link back up.
                    mIcon.Icon = mNoServiceWarningIcon;
                    trySubscription();
                }
            }
        }

        /// <summary>
        /// Handles pushed service messages, which arrive on a WCF callback thread.
        /// </summary>
        private void mPublisherClient_MessageEventHandler(object sender, ServiceMessageEventArgs e)
        {
            // Handled on mMenu's thread, which draws the icon and shows balloons; the service
            // thread does not wait.
            if (mMenu.InvokeRequired)
            {
                mMenu.BeginInvoke(new EventHandler<ServiceMessageEventArgs>(mPublisherClient_MessageEventHandler), sender, e);
                return;
            }

            // The culture is set on this thread so the localised strings match the UI.
            L10NUtil.SetCulture();

            //L10N
            //If the ballon is a generic one from the install, only post it.
            if (e.SystemEvent.SystemState == SystemStateType.NullState)
            {
                // NullState messages only post a balloon and leave the icon and tooltip unchanged.
                postBalloon(BalloonInfoFactory.GetBalloonInfo(e, PlatformString));
                return;
            }
            else
            {
                switch (e.SystemEvent.SystemState)
                {
                    case SystemStateType.CriticalStorage:
                        mIcon.Icon = mErrorIcon;
                        break;
                    case SystemStateType.NonCriticalStorage:
                    case SystemStateType.DedupeExpired:
                        mIcon.Icon = mWarningIcon;
                        break;
                    case SystemStateType.StorageBusy:
                        mIcon.Icon = mBusyIcon;
                        break;

                    case SystemStateType.Normal:
                    case SystemStateType.Unsupported:
                    case SystemStateType.PostFailure:
                        mIcon.Icon = mNormalIcon;
                        break;

                    default:
                        mIcon.Icon = mNoServiceWarningIcon;
                        break;
                }
            }

            // The localised format string may not match the event arguments; a FormatException, or
            // an ArgumentException such as a tooltip that is too long, falls back to the platform
            // name as the tooltip.
            try
            {
                if (e.SystemEvent.EventArguments != null)
                {
                    mIcon.Text = String.Format(CultureInfo.CurrentCulture, BalloonInfoFactory.GetStorageEventStringFromType(e.SystemEvent.EventDescription,PlatformString), e.SystemEvent.EventArguments);
                }
                else
                {
                    mIcon.Text = String.Format(CultureInfo.CurrentCulture, BalloonInfoFactory.GetStorageEventStringFromType(e.SystemEvent.EventDescription,PlatformString));
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException)
            {
                mIcon.Text = PlatformString;
            }
        }

        #endregion
        #region Acessors

        /// <summary>
        /// The server or non-server product title, chosen by mServerPlatform; it is reread each
        /// time, so it follows later platform changes.
        /// </summary>
        private string PlatformString
        {
            get
            {
                return mServerPlatform ? String.Format(CultureInfo.CurrentCulture, L10N.IAStorIcon.I_3_0_16) : String.Format(CultureInfo.CurrentCulture, L10N.IAStorIcon.I_1_0_1);
            }
        }

        #endregion

        #region Context Menu
        private void createContextMenu()
        {
            mIcon.ContextMenuStrip = mMenu;

            mMenu.Items.Add(mMenuTitle);
            mMenu.Items.Add(mMenuSeparator);
            mMenu.Items.Add(mMenuShowInfo);
            mMenu.Items.Add(mMenuShowWarning);
            mMenu.Items.Add(mMenuShowError);

            mMenu.Items.Add(mOpenUIConsole);
            addCloseTrayIcon();

            // An explicit flow direction from the resources takes precedence; when none is given,
            // the current UI culture decides.
            var flow = IntelVisualDesign.L10N.IntelVisualDesign.FlowDirection;
            if (string.IsNullOrEmpty(flow))
            {
                if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                {
                    mMenu.RightToLeft = RightToLeft.Yes;
                }
            }
            else
            {
                if (String.Compare(flow, "RIGHTTOLEFT", StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    mMenu.RightToLeft = RightToLeft.Yes;
                }
            }
            mMenuTitle.Text = PlatformString;
            mMenuShowInfo.Text = IAStorIcon.L10N.IAStorIcon.I_1_0_3;
            mMenuShowError.Text = IAStorIcon.L10N.IAStorIcon.I_1_0_5;
            mMenuShowWarning.Text = IAStorIcon.L10N.IAStorIcon.I_1_0_4;
            mOpenUIConsole.Text = IAStorIcon.L10N.IAStorIcon.I_1_0_2;
            mMenuTitle.Font = new Font(mMenuTitle.Font, FontStyle.Bold);
            mMenuShowError.CheckOnClick = true;
            mMenuShowWarning.CheckOnClick = true;
            mMenuShowInfo.CheckOnClick = true;

            mMenuShowError.Checked = mSettings.ShowError;
            mMenuShowWarning.Checked = mSettings.ShowWarning;
            mMenuShowInfo.Checked = mSettings.ShowInfo;

            // Handlers are attached after the initial Checked values are set, so loading the
            // preferences does not write them straight back.
            enableMenuPreferenceHandlers();
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method in non-debug builds.
        /// </summary>
        [Conditional("DEBUG")]
        private void addCloseTrayIcon()
        {
            mMenuCloseIcon.Text = "Debug Close the Tray Icon";
            mMenu.Items.Add(mMenuCloseIcon);
        }

        private void enableMenuPreferenceHandlers()
        {
            mMenuShowError.Click += menuShowError_Click;
            mMenuShowWarning.Click += menuShowWarning_Click;
            mMenuShowInfo.Click += menuShowInfo_Click;
            mOpenUIConsole.Click += OpenUiConsole_Click;
            mMenuCloseIcon.Click += closeIcon_Click;
        }

        private void disableMenuPreferenceHandlers()
        {
            mMenuShowError.Click -= menuShowError_Click;
            mMenuShowWarning.Click -= menuShowWarning_Click;
            mMenuShowInfo.Click -= menuShowInfo_Click;
            mOpenUIConsole.Click -= OpenUiConsole_Click;
            mMenuCloseIcon.Click -= closeIcon_Click;
        }

        private void closeIcon_Click(object sender, EventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// CheckOnClick has already toggled Checked by the time Click fires, so the new state is
        /// what gets stored.
        /// </summary>
        private void menuShowError_Click(object sender, EventArgs e)
        {
            mSettings.ShowError = mMenuShowError.Checked;
            mSettings.Write();
        }

        private void menuShowWarning_Click(object sender, EventArgs e)
        {
            mSettings.ShowWarning = mMenuShowWarning.Checked;
            mSettings.Write();
        }

        private void menuShowInfo_Click(object sender, EventArgs e)
        {
            mSettings.ShowInfo = mMenuShowInfo.Checked;
            mSettings.Write();
        }

        private void OpenUiConsole_Click(object sender, EventArgs e)
        {
            try
            {
                using (System.Diagnostics.Process process = new System.Diagnostics.Process())
                {
                    // No extension is given, so the process start relies on the executable being
                    // resolved without it.
                    process.StartInfo.FileName = Application.StartupPath + "\\IAStorUI";

                    //Original Status
                    int windowIndex = 0, serverWindowIndex = 0;

                    //Launch IAStorUI[.EXE] if window does not exist
                    if (!WindowsHelpers.WindowExists(IAStorIcon.L10N.IAStorIcon.I_1_0_1, ref windowIndex) &&
                        !WindowsHelpers.WindowExists(IAStorIcon.L10N.IAStorIcon.I_3_0_16, ref serverWindowIndex))
                    {
                        process.Start();
                    }

                }
            }
            catch (System.InvalidOperationException ex)
            {
                DebugLog.LogEvent("StorageIcon.cs. OpenUiConsole_Click:" + ex.Message);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                DebugLog.LogEvent("StorageIcon.cs. OpenUiConsole_Click:" + ex.Message);
            }
        }

        private delegate void menuSettingCallback();

        #endregion

        #region Balloon logic

        /// <summary>
        /// Post a balloon with the given information.
        /// </summary>
        /// <param name="info">The containter for the information to display in the balloon.</param>
        private void postBalloon(BalloonInfo info)
        {
            // Severities are filtered independently. Info and Success balloons are shown only when
            // ShowInfo is set; any other severity is never posted.
            if (mSettings.ShowError && info.Severity == EventSeverity.Error)
            {
                mBalloonQueue.Post(info);
            }
            else if (mSettings.ShowWarning && info.Severity == EventSeverity.Warning)
            {
                mBalloonQueue.Post(info);
            }
            else if (mSettings.ShowInfo)
            {
                if (info.Severity == EventSeverity.Info || info.Severity == EventSeverity.Success)
                {
                    mBalloonQueue.Post(info);
                }
            }
        }
        #endregion

        #region Start/Stop
        private String ServiceNotRunningString
        {
            get
            {
                return mServerPlatform ? String.Format(CultureInfo.CurrentCulture, L10N.IAStorIcon.I_3_0_17) : String.Format(CultureInfo.CurrentCulture, L10N.IAStorIcon.I_1_0_50);
            }
        }


        //Initial running.
        /// <summary>
        /// Start the IAStorIcon application.
        /// </summary>
        public void Start()
        {

            // The balloon click and double-click are attached here rather than in the constructor,
            // so they are live only after Start.
            mIcon.BalloonTipClicked += OpenUiConsole_Click;
            mIcon.DoubleClick += OpenUiConsole_Click;

            //By default, always show offline since we don't know the platform yet.
            mIcon.Text = ServiceNotRunningString;
            mIcon.Icon = mNoServiceWarningIcon;
            mIcon.Visible = mSettings.ShowIcon;

            //Try to subscribe to the service.
            trySubscription();
        }

        #endregion


        #region Udpate Setting

        /// <summary>
        /// Reloads from the server, preferences for the TrayIcon.
        /// </summary>
        private void updatePreferences()
        {
            //disable the menu handlers so that we don't respond to the menu items
            //being modified while we're doing updating ourselves.
            disableMenuPreferenceHandlers();
            // The settings object is rebuilt from the stored preferences, replacing the cached
            // copy.
            mSettings = Preferences.TrayIconSettings.Create();
            mMenuShowError.Checked = mSettings.ShowError;
            mMenuShowWarning.Checked = mSettings.ShowWarning;
            mMenuShowInfo.Checked = mSettings.ShowInfo;

            mIcon.Visible = mSettings.ShowIcon;

            // Handlers are reattached only after the menu check marks reflect the stored values,
            // so the reload does not write them back to the preferences.
            enableMenuPreferenceHandlers();
        }

        /// <summary>
        /// Reload the tray settings from preference file.
        /// </summary>
        public void ReloadSetting()
        {
            try
            {
                // The file watcher raises events on a pool thread, so the update is marshalled to
                // the menu's UI thread.
                if (mMenu.InvokeRequired)
                {
                    menuSettingCallback d = new menuSettingCallback(updatePreferences);
                    mMenu.Invoke(d);
                }
                else
                {
                    updatePreferences();
                }

            }
            catch (Exception) { };
        }

        public void FileWatcher()
        {
            _watcher?.Dispose();
            _watcher = new FileSystemWatcher();

            try
            {
                _watcher.Path = Preferences.SystemPreferencesBuilder.PathToUserFile;
                // Only changes to this one file in the user preferences folder trigger a reload.
                _watcher.Filter = "NAISettings.xml";

                // Raising is enabled before the Changed handler is attached; a change in between
                // is missed.
                _watcher.EnableRaisingEvents = true;

                _watcher.Changed += Watcher_Changed;
            }
            catch (Exception ex) when (ex is IOException || ex is ArgumentException)
            {
                // A missing folder makes the Path setter throw an ArgumentException.
                MessageBox.Show("File not found", "Failure", MessageBoxButtons.OK, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1,
                    CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? MessageBoxOptions.RtlReading : 0);

            }

        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            ReloadSetting();
        }
        #endregion

        #region Shutdown

        /// <summary>
        /// Stop and shut down the IAStorIcon.
        /// </summary>
        public void Stop()
        {
            try
            {
                // Holding mStopLock makes Stop run one step at a time even when it is called
                // from several threads.
                lock (mStopLock)
                {
                    // Set first, so that a channel closing during unsubscribe does not start a
                    // reconnect, because trySubscription checks this flag.
                    _storageIconStopping = true;

                    //Remove notify icon from the taskbar.
                    mIcon.Visible = false;

                    //If subscribed to the events, unsubscribe.
                    if (mServerProxy.State == CommunicationState.Opened)
                    {
                        try
                        {
                            mServerProxy.Unsubscribe();
                        }
                        catch (CommunicationException) { }
                    }

                    //Close the server port.
                    tearDownService();

                    
                        mIcon.BalloonTipClicked -= OpenUiConsole_Click;

                        mIcon.DoubleClick -= OpenUiConsole_Click;

                   

                    //Flush all balloons left in the queue.
                    mBalloonQueue.Flush();


                    //Kill the application.
                    Application.Exit();
                }
            }
            catch (Exception ex)
            {
                DebugLog.LogEvent("StorageIcon.cs. Stop:" + ex.Message);
            }
        }
        #endregion

        #region Event Filter

        /// <summary>
        /// Responds to user settings changed event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EventSink_UserSettingsChanged(object sender, UserSettingsEventArgs e)
        {
            //Is user settings changed event belong to this session.
            if (e.User.Equals(System.Security.Principal.WindowsIdentity.GetCurrent().Name))
            {
                try
                {
                    if (mMenu.InvokeRequired)
                    {
                        menuSettingCallback d = new menuSettingCallback(updatePreferences);
                        mMenu.Invoke(d);
                    }
                    else
                    {
                        updatePreferences();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Properly disposes of the WCF proxies.
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // The guard keeps a second Dispose call from disposing the components twice or calling
            // the service again.
            if (mDisposed)
                return;

            if (disposing)
            {
                mMenu.Dispose();
                mMenuTitle.Dispose();
                mMenuSeparator.Dispose();
                mMenuShowError.Dispose();
                mMenuShowInfo.Dispose();
                mOpenUIConsole.Dispose();
                mMenuCloseIcon.Dispose();
                mIcon.Dispose();
                mMenuShowWarning.Dispose();


                _watcher?.Dispose();


                //Calling unsubcribe here ensures unsubscribe will happen.
                //In cases where user hits Exit Storage, this will be a 
                //duplicate call.
                // A faulted or already closed proxy is aborted instead, which releases it as well.
                try
                {
                    mServerProxy.Unsubscribe();
                    mServerProxy.Close();
                }
                catch (Exception ex) when (ex is CommunicationException || ex is ObjectDisposedException)
                {
                    mServerProxy.Abort();
                }
            }

            mDisposed = true;

        }

        /// <summary>
        /// Finalizer for StorageIcon, should never be called.
        /// </summary>
        ~StorageIcon()
        {
            // Only the flag is set on this path; managed objects may already have been finalized.
            Dispose(false);
        }
        #endregion

        private bool mDisposed;
        private static Icon mNormalIcon = IAStorIcon.L10N.IAStorIcon.TrayDiskNormal;
        private static Icon mBusyIcon = IAStorIcon.L10N.IAStorIcon.TrayDiskBusy;
        private static Icon mErrorIcon = IAStorIcon.L10N.IAStorIcon.TrayDiskError;
        private static Icon mWarningIcon = IAStorIcon.L10N.IAStorIcon.TrayDiskWarning;
        private static Icon mNoServiceWarningIcon = IAStorIcon.L10N.IAStorIcon.TrayNoServiceWarning;
    }
}
