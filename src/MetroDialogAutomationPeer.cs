/*
 * Describes a metro dialog to UI automation as a custom control whose class name is the dialog's
 * runtime type name and whose name includes the dialog title.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;

namespace talnelor
{
    /// <summary>
    /// https://github.com/MahApps/MahApps.Metro/issues/2907
    ///     For windows automation (bugs!)
    /// </summary>
    public class MetroDialogAutomationPeer : FrameworkElementAutomationPeer
    {
        public MetroDialogAutomationPeer(BaseMetroDialog owner) : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return this.Owner.GetType().Name;
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }

        /// <summary>
        /// Appends the title after a space when it is non-empty. A base name of "Export" and a
        /// title of "Backups" give "Export Backups"; an empty title leaves the base name unchanged.
        /// </summary>
        protected override string GetNameCore()
        {
            // The cast holds because the constructor accepts only a BaseMetroDialog owner.
            var dialogTitle = ((BaseMetroDialog)this.Owner).Title;
            var result = base.GetNameCore();
            if (!string.IsNullOrEmpty(dialogTitle))
            {
                result = result + " " + dialogTitle;
            }
            return result;
        }
    }
}
