/*
 * Tracks the progress of one sync operation. Start records the total work and resets the count.
 * Each Advance adds to the count and, if a ProgressArg was supplied, sets its current-item rate to
 * done/total and raises the progress-changed event through TcpSendThread. Cancel only sets a flag,
 * which the caller polls through IsCanceled.
 */
using BriveriaDdmLib;
using DesktopAppWPF.Common;

namespace DesktopAppWPF.CmdProcessor
{
    public class InstallApkProgress : ISyncProgressMonitor
    {
        /// <summary>
        /// Starts at long.MaxValue, so an Advance before Start gives a rate near zero rather than a
        /// division by zero.
        /// </summary>
        private long mTotalWork = long.MaxValue;
        private long mHasDoneWork = 0L;
        private ProgressArg mProgress;
        /// <summary>
        /// Volatile, so a Cancel made on one thread is seen by IsCanceled on another.
        /// </summary>
        private volatile bool isCancel = false;  //标识用户主动点击了取消


        public InstallApkProgress(ProgressArg progress)
        {
            this.mProgress = progress;
        }

        public void Start(long totalWork)
        {
            this.mTotalWork = totalWork;
            this.mHasDoneWork = 0L;
        }

        public void Stop()
        {
        }

        public void Cancel()
        {
            isCancel = true;
        }

        public bool IsCanceled()
        {
            return isCancel;
        }

        public void StartSubTask(string name)
        {
        }

        public void Advance(long work)
        {
            this.mHasDoneWork += work;
            if (mProgress != null)
            {
                this.mProgress.CurrentItemProgressRate = this.mHasDoneWork * 1.0 / this.mTotalWork;
                TcpSendThread.RaiseCmdProgressChangedEvent(mProgress);
            }
        }
    }
}
