/*
 * Adds to the dialog base an export path, a step value and three events. Derived export dialogs
 * raise these events through the Notify methods, each with this dialog as sender and empty event
 * args.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Windows.Controls;

namespace talnelor
{
    public class CustomExportDialogBase : CustomDialogBase
    {
        public event EventHandler ExportStarted;
        public event EventHandler ExportCanceled;
        public event EventHandler ExportFinished;

        public string ExportPath { get; set; }

        protected ExportDialogStep dialogStep;
        /// <summary>
        /// ApplyDialogStep runs only when the new step differs from the stored one, so assigning
        /// the current step, including the initial default, does nothing.
        /// </summary>
        public ExportDialogStep DialogStep { get { return this.dialogStep; } set { if (this.dialogStep != value) { this.dialogStep = value; this.ApplyDialogStep(value); } } }

        /// <summary>
        /// Empty hook for derived dialogs to update their view for the given step.
        /// </summary>
        protected virtual void ApplyDialogStep(ExportDialogStep step)
        {

        }

        public void NotifyExportStarted()
        {
            if (this.ExportStarted != null)
                this.ExportStarted(this, new EventArgs());
        }

        public void NotifyExportCanceled()
        {
            if (this.ExportCanceled != null)
                this.ExportCanceled(this, new EventArgs());
        }

        public void NotifyExportFinished()
        {
            if (this.ExportFinished != null)
                this.ExportFinished(this, new EventArgs());
        }
    }
}
