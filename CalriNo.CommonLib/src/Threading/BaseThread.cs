/*
 * Runs a repeating work loop on a thread-pool thread and gives subclasses hooks for
 * initialization, each work step, interruption and termination. StartThread queues WorkThread and
 * blocks on mainNotifyEvent until the worker has run InitializeWorkThread. The worker then waits
 * on childNotifyEvent for up to ChildTerminateWait milliseconds between calls to
 * ExecuteWorkThread. StopThread resets mainNotifyEvent, calls InterruptWorkThread, sets
 * childNotifyEvent to end the loop, and blocks again until the worker's cleanup sets
 * mainNotifyEvent. The loop also ends when ExecuteWorkThread returns false or throws.
 */
using System;
using System.Threading;

using CalriNo.CommonLib.General;

namespace CalriNo.CommonLib.Threading
{
    public class BaseThread
    {
        #region definitions
        #region constants
        #endregion constants
        #endregion definitions

        #region members
        /// <summary>
        /// An AutoResetEvent, so one Set from StopThread releases a single wait in the loop and
        /// then resets itself.
        /// </summary>
        AutoResetEvent  childNotifyEvent;
        /// <summary>
        /// Set true by the worker when it starts and false when it ends. StartThread and StopThread
        /// read it to avoid starting twice or stopping an idle worker.
        /// </summary>
        bool            m_bIsThreadRunning;
        bool            m_bShutdown;
        /// <summary>
        /// Milliseconds the loop waits for a stop signal before each ExecuteWorkThread call. It
        /// defaults to 2000, so work runs about every 2 seconds plus the time the work itself
        /// takes.
        /// </summary>
        int             m_iChildTerminateWait;
        /// <summary>
        /// A ManualResetEvent that the worker sets after initialization and again after cleanup.
        /// The caller resets it before each wait so an earlier signal cannot release the new wait.
        /// </summary>
        ManualResetEvent mainNotifyEvent;
        #endregion members

        #region properties
        protected int ChildTerminateWait
        {
            get { return this.m_iChildTerminateWait; }
            set { this.m_iChildTerminateWait = value; }
        }

        public bool IsThreadRunning
        {
            get { return this.m_bIsThreadRunning; }
            set { this.m_bIsThreadRunning = value; }
        }

        /// <summary>
        /// These three properties store nothing here. They read and write the shared Logging
        /// instance, so a change affects every other user of it.
        /// </summary>
        public bool LogConsole
        {
            get { return Logging.Instance.LogConsole; }
            set { Logging.Instance.LogConsole = value; }
        }

        public string LogFile
        {
            get { return Logging.Instance.LogFile; }
            set { Logging.Instance.LogFile = value; }
        }

        public int LoggingLevel
        {
            get { return Logging.Instance.LoggingLevel; }
            set { Logging.Instance.LoggingLevel = value; }
        }

        public bool Shutdown
        {
            get { return m_bShutdown; }
            set { m_bShutdown = value; }
        }

        #endregion properties

        #region methods
        #region constructor
        public BaseThread()
        {
            m_iChildTerminateWait = 2000;
            mainNotifyEvent = new ManualResetEvent(false);
            childNotifyEvent = new AutoResetEvent(false);
        }
        #endregion constructor

        /// <summary>
        /// Called once per loop pass. Returning false ends the loop and leads to
        /// TerminateWorkThread.
        /// </summary>
        protected virtual bool ExecuteWorkThread()
        {
            return true;
        }

        /// <summary>
        /// Runs on the worker before StartThread returns. Returning false, or throwing, makes
        /// StartThread return false.
        /// </summary>
        protected virtual bool InitializeWorkThread()
        {
            return true;
        }

        /// <summary>
        /// Calls the hook with pbAbort false and leaves the loop running, whereas StopThread passes
        /// true.
        /// </summary>
        public bool InterruptThread()
        {
            this.InterruptWorkThread(false);
            return true;
        }

        protected virtual void InterruptWorkThread(bool pbAbort)
        {
            return;
        }
 
        /// <summary>
        /// Blocks until the worker has finished InitializeWorkThread and set mainNotifyEvent, then
        /// reports whether initialization succeeded; an initialization that throws counts as
        /// failed. If the worker never signals, this call waits forever.
        /// </summary>
        public bool StartThread()
        {
            #region try
            try
            {
                // A second call while the worker runs returns true without queuing another worker.
                if( IsThreadRunning)
                    return true;

                mainNotifyEvent.Reset();
                Logging.Instance.Log(this.ToString() + ".BaseThread.StartThread() - mainNotifyEvent reset.");
                // If QueueUserWorkItem returns false, no worker will ever set the event, so
                // returning here avoids waiting forever.
                if (ThreadPool.QueueUserWorkItem(new WaitCallback(WorkThread)))                
                {
                    //wait for the worker thread to complete initialization
                    mainNotifyEvent.WaitOne();
                    Logging.Instance.Log(this.ToString() + ".BaseThread.StartThread() - mainNotifyEvent detected.");
                }
                else
                {
                    return false;
                }
            }
            catch( Exception exp )
            {
                Logging.Instance.Log(Logging.ErrorLevels.Error, this.ToString() + ".BaseThread.StartThread() - An Exception was detected - " + exp.Message);
                Logging.Instance.Log(Logging.ErrorLevels.Error, exp.ToString());
            }
            #endregion try
            // The worker has already cleared IsThreadRunning on failed initialization or kept it
            // true, so this value is the initialization result.
            return IsThreadRunning;
        }

        /// <summary>
        /// Asks the worker to stop and blocks until its cleanup sets mainNotifyEvent. If no worker
        /// is running, it returns at once.
        /// </summary>
        public bool StopThread()
        {
            #region try
            try
            {
                if (!IsThreadRunning)
                    return true;
                int ihandle = this.mainNotifyEvent.Handle.ToInt32();
                // Reset before signalling the worker, so only the cleanup Set, and not the earlier
                // initialization Set, releases the wait below.
                mainNotifyEvent.Reset();
                Logging.Instance.Log(this.ToString() + ".BaseThread.StopThread() - mainNotifyEvent reset.");
                InterruptWorkThread(true);
                // Wakes the worker's WaitOne, which returns true and is stored as Shutdown, ending
                // the loop.
                childNotifyEvent.Set();
                mainNotifyEvent.WaitOne();
                Logging.Instance.Log(this.ToString() + ".BaseThread.StopThread() - mainNotifyEvent detected.");

            }
            catch (Exception exp)
            {
                Logging.Instance.Log(Logging.ErrorLevels.Error, this.ToString() + ".BaseThread.StopThread() - An Exception was detected - " + exp.Message);
                Logging.Instance.Log(Logging.ErrorLevels.Error, exp.ToString());
            }
            #endregion catch
            // Runs after a stop or after a caught exception, but the early return above skips it
            // when no worker was running.
            Logging.Instance.Dispose();
            return true;
            
        }

        /// <summary>
        /// Called once after the loop ends without an exception; WorkThread ignores its return
        /// value.
        /// </summary>
        protected virtual bool TerminateWorkThread()
        {
            return true;
        }

        #region method delegates
        private void WorkThread(object stateInfo)
        {
            // Set before initialization. The failure branch sets it back to false before
            // signalling, so StartThread reads the right result.
            IsThreadRunning = true;
            #region work thread initialize
            bool bInitialized = false;
            try
            {
                bInitialized = InitializeWorkThread();
            }
            catch (Exception exp)
            {
                Logging.Instance.Log(Logging.ErrorLevels.Error, this.ToString() + ".BaseThread.WorkThread() - Initialization failed - " + exp.Message);
            }
            if (!bInitialized)
            {
                IsThreadRunning = false;
                // Compares the event's raw handle value with -1 and attempts the Set only when
                // they differ.
                if (this.mainNotifyEvent.Handle.ToInt32() != -1)
                {
                    mainNotifyEvent.Set();
                    Logging.Instance.Log(this.ToString() + ".BaseThread.StartThread() - mainNotifyEvent sent.");
                }
                return;    
            }
            else
            {
                if (this.mainNotifyEvent.Handle.ToInt32() != -1)
                {
                    mainNotifyEvent.Set();
                    Logging.Instance.Log(this.ToString() + ".BaseThread.StartThread() - mainNotifyEvent sent.");
                }
                // Cleared after signalling, so a Shutdown value left true by an earlier run does
                // not end the new loop at once.
                Shutdown = false;
            }
            #endregion work thread initialize

            #region try
            try
            {

                while (!Shutdown)
                {
                    // WaitOne returns true when StopThread sets childNotifyEvent and false on
                    // timeout. A timeout therefore runs one more work step, and a stop ends the
                    // loop without one.
                    Shutdown = childNotifyEvent.WaitOne(ChildTerminateWait, false);
                    if (!Shutdown)
                        Shutdown = ! this.ExecuteWorkThread();
                }

                Logging.Instance.Log(this.ToString() + ".BaseThread.WorkThread() - Connection shutdown begin.");

                // Skipped when ExecuteWorkThread throws. The catch below logs the exception and
                // the cleanup still runs.
                TerminateWorkThread();
                Logging.Instance.Log(this.ToString() + ".BaseThread.WorkThread() - Terminate worker thread called.");
            }
            catch (Exception exp)
            {
                Logging.Instance.Log(Logging.ErrorLevels.Error, this.ToString() + ".BaseThread.WorkThread() - Exception occurred - " + exp.Message);
                Logging.Instance.Log(Logging.ErrorLevels.Error, exp.ToString());
            }
            #endregion try
            
            // Takes a lock on this object around the final signal and the change to the running
            // flag.
            lock (this)
            {
                #region work thread cleanup

                try
                {
                    Logging.Instance.Log(this.ToString() + ".BaseThread.WorkThread() - Begin signal to parent.");

                    if (this.mainNotifyEvent.Handle.ToInt32() != -1)
                    {

                        int ihandle = this.mainNotifyEvent.Handle.ToInt32();
                        // Releases the wait in StopThread. When the loop ended on its own nothing
                        // is waiting, and the event stays set until the next Reset.
                        mainNotifyEvent.Set();
                        Logging.Instance.Log(this.ToString() + ".BaseThread.WorkThread() - mainNotifyEvent sent.");
                    }
                    IsThreadRunning = false;
                    Logging.Instance.Log(this.ToString() + ".BaseThread.WorkThread() - IsThreadRunning set to false.");

                    Logging.Instance.Log(this.ToString() + ".BaseThread.WorkThread() - Connection shutdown end.");


                }
                catch (Exception exp)
                {
                    Logging.Instance.Log(Logging.ErrorLevels.Error, this.ToString() + ".BaseThread.WorkThread() - Exception thrown.");
                    Logging.Instance.Log(Logging.ErrorLevels.Error, exp.ToString());
                    // Clears the running flag even when logging or signalling throws, so a later
                    // StartThread can queue a new worker.
                    IsThreadRunning = false;
                }

                #endregion work thread cleanup
            }
        }
        #endregion method delegates
        #endregion methods
    }
}
