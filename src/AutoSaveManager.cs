using System;
using System.Windows.Threading;

namespace talnelor
{
    /// <summary>
    /// Saves the open document and stores a backup of its text once typing has paused for two
    /// seconds. An untitled document is not saved, but its text is backed up.
    /// </summary>
    public class AutoSaveManager
    {
        private readonly DispatcherTimer timer;

        public MdEditor Editor { get; set; }

        public AutoSaveManager()
        {
            timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timer.Tick += timer_Tick;
        }

        /// <summary>
        /// Each change restarts the wait.
        /// </summary>
        public void OnTextChanged()
        {
            timer.Stop();
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            var fileManager = SdApp.GetInstance().FileMngr;
            if (fileManager.CurrentItem != null && Editor.IsModified)
            {
                fileManager.SaveCurrent(false, true, false);
            }
            fileManager.BackupManager.OnTimer(fileManager.CurrentFile, Editor.Text);
        }
    }
}
