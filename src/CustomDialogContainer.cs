using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Automation.Peers;
using System.Windows.Threading;

namespace talnelor
{
    public class CustomDialogContainer : CustomDialog
    {
        protected override void OnShown()
        {
            base.OnShown();
            // MinHeight is reset after showing so that the dialog can shrink to its content.
            this.Invoke(() => this.MinHeight = 0);
        }

        // This is the bread and butter of this code snippet. Here we create our own automation peer implementation
        // To override the AutomationControlType to Custom.
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // The peer reports the control type as Custom for UI Automation.
            return new MetroDialogAutomationPeer(this);
        }
    }
}
