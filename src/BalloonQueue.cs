using System;
using System.Windows.Forms;
using IAStorCommon;
using IAStorDataMgrSvcInterfaces;
using IAStorUtil;
using IAStorCommon.IAStorDataMgrSvc;
using System.Collections.Generic;
namespace IAStorIcon
{
    /// <summary>
    /// Determines what balloon message to post next.  The reason why a queue
    /// is used because the DataMgrSvc can post events faster than the messages 
    /// can fade in and fade out.  This ensurs that the we are synced with the
    /// server.
    /// </summary>
    public class BalloonQueue
    {
        /// <summary>
        /// The icon that holds the balloon events
        /// </summary>
        NotifyIcon mIcon;
        /// <summary>
        /// Locked by Post, Flush and the balloon-closed handler, since posts and balloon events can
        /// interleave.
        /// </summary>
        Queue<BalloonInfo> mQueue = new Queue<BalloonInfo>();
        /// <summary>
        /// Null means no balloon is showing, so the next post is displayed at once instead of
        /// queued.
        /// </summary>
        BalloonInfo mCurrentDisplayInfo;
        /// <summary>
        /// Holds the time the current balloon is expected to end, not the time it started.
        /// </summary>
        DateTime mLastMessage = DateTime.Now;
        /// <summary>
        /// Set while a balloon is being shown: Mono closes the previous balloon window then, even
        /// one that has already closed, and reports that close, which must not show the next one.
        /// </summary>
        bool mShowing;
        

        /// <summary>
        /// Builds the queue for the balloon
        /// </summary>
        /// <param name="icon">notify icon that shows the balloons</param>
        public BalloonQueue(NotifyIcon icon)
        {
            if (icon != null)
            {
                this.mIcon = icon;
                this.mIcon.BalloonTipClosed += new EventHandler(this.mIcon_BalloonTipClosed);
                // A click is handled like a close so the next queued balloon is shown.
                this.mIcon.BalloonTipClicked += new EventHandler(this.mIcon_BalloonTipClosed);
                // 9000 ms; with a null icon DisplayTime stays 0 and displayBalloon would fail on
                // the null icon.
                this.DisplayTime = 9000;
            }
        }

        private BalloonQueue() 
        {}

        /// <summary>
        /// How long to show the balloon
        /// </summary>
        public int DisplayTime { get; set; }

        void mIcon_BalloonTipClosed(object sender, EventArgs e)
        {
            lock (this.mQueue)
            {                
                if (this.mShowing)
                    return;
                // Shows the next queued balloon; only when the queue is empty is the display
                // marked idle.
                if (this.mQueue.Count > 0)
                {
                    this.displayBalloon(this.mQueue.Dequeue());
                    return;                    
                }
              
                this.mCurrentDisplayInfo = null;
            }
        }

        /// <summary>
        /// Puts the balloon event on the queue
        /// </summary>
        /// <param name="info">Ballon event to display</param>
        public void Post(BalloonInfo info)
        {
        
            lock (this.mQueue)
            {
                if (this.mCurrentDisplayInfo == null)
                {
                    displayBalloon(info);
                    return;
                }

                this.mQueue.Enqueue(info);
                

                // If the current balloon's time has already passed without a close event, the
                // oldest queued balloon is shown now so the queue keeps draining.
                if (this.mLastMessage < DateTime.Now)
                {      
                    this.displayBalloon(this.mQueue.Dequeue());
                }
            }
        }

        private void displayBalloon(BalloonInfo info)
        {
            this.mCurrentDisplayInfo = info;
            this.mShowing = true;
            try
            {
                this.mIcon.ShowBalloonTip(this.DisplayTime, info.Title, info.Description, info.Icon);
            }
            finally
            {
                this.mShowing = false;
            }
            // Stores the expected end time, for example 9000 ms after now, which Post compares
            // with the current time.
            this.mLastMessage = DateTime.Now.AddMilliseconds(this.DisplayTime);
        }

        /// <summary>
        /// Removes all balloons waiting in the queue
        /// </summary>
        public void Flush()
        {
            lock (this.mQueue)
            {
                // Only clears waiting balloons; the one already showing stays up.
                this.mQueue.Clear();
            }            
        }
        
        
    }
}
