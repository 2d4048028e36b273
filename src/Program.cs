/*
 * Starts the tray application. It sets the culture, registers a handler for unhandled exceptions,
 * creates and starts a StorageIcon, and hooks application exit and session ending so that either
 * one calls Stop. It then runs a message loop with no main form.
 */
using System;
using System.Windows.Forms;
using IAStorCommon.IAStorDataMgrSvc;
using System.ServiceModel;
using IAStorDataMgrSvcInterfaces;
using IAStorCommon;
using IAStorUtil;



namespace IAStorIcon
{

    class Program
    {
        static StorageIcon storeIcon;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            L10NUtil.SetCulture();
            AppDomain.CurrentDomain.UnhandledException += 
                new UnhandledExceptionEventHandler(domain_UnhandledException);            
            storeIcon = new StorageIcon();
            storeIcon.Start();
            
            Application.ApplicationExit += 
                new EventHandler(Application_ApplicationExit);
                Microsoft.Win32.SystemEvents.SessionEnding += 
                    new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);
          
            // With no form, Run keeps this thread pumping messages for the tray icon until
            // Application.Exit is called.
            Application.Run();            

        }


        public static void Application_ApplicationExit(Object sender, EventArgs e)
        {
            storeIcon.Stop();            
        }

        public static void SystemEvents_SessionEnding(Object sender, 
                                    Microsoft.Win32.SessionEndingEventArgs e)
        {
            storeIcon.Stop();
        }



        private static void domain_UnhandledException(Object sender, UnhandledExceptionEventArgs e)
        {

            // The exception is not logged, and this handler does not stop the process from
            // ending.
        }        
    }
}
