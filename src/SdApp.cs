/*
 * Keeps one process-wide application object that owns the FileManager, creating it lazily on first
 * request, and exposes an event raised through RaiseApplicationRegistered.
 */
using System;
using System.Security.AccessControl;
using System.Threading;
using System.Linq;

namespace talnelor
{
    /*
        * Main application class, singleton like clearing other members from scope and minimizes amount of singleton classes  
        * Members can be accessed like that:
        * SdApp.GetInstance().FileMngr
        */
    public class SdApp: IDisposable
    {
        #region Public event handlers

        /*
         * Tells that main application is ready.
         */
        public event EventHandler ApplicationRegistered;

        #endregion

        private static SdApp oSingleton;
        /// <summary>
        /// Guards creation in GetInstance so concurrent first calls build only one instance.
        /// </summary>
        private static Mutex oMutex = new Mutex();

        private FileManager fileMngr = null;

        #region Properties
        public FileManager FileMngr
        {
            get
            {
                return fileMngr;
            }
        }
        #endregion
        
        #region Utility functions
        #region Event Invokation
        public void RaiseApplicationRegistered()
        {
            // Skips raising when no handlers are attached, since invoking a null delegate would
            // throw.
            if(this.ApplicationRegistered != null)
            {
                this.ApplicationRegistered(this, new EventArgs());
            }
        }
        #endregion

        /**
         * Create / Returns the singleton
         */
        public static SdApp GetInstance()
        {      
            oMutex.WaitOne();
            try
            {
                if(SdApp.oSingleton == null)
                {
                    SdApp.oSingleton = new SdApp();
                }
            }
            finally
            {
                // Released in finally so an exception from the constructor does not leave the
                // mutex held and block every later caller.
                oMutex.ReleaseMutex();
            }
            return SdApp.oSingleton;       
        }
        #endregion

        public void Dispose()
        {
            // Only the FileManager is released; the static instance reference is kept, so later
            // GetInstance calls return this same object.
            this.FileMngr.Dispose();
        }

        private SdApp()
        {
            fileMngr = new FileManager();         
        }   
    }
}
