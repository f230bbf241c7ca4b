/*
 * Event data carrying two read-only flags for an activation request; the constructor overwrites
 * both true defaults.
 */
using System;

namespace Elysium.JobScheduler.ViewModel
{
    public class RequestActivateEventArgs : EventArgs
    {
        public bool WindowVisible { get; } = true;

        public bool NotifyIcon { get; } = true;

        public RequestActivateEventArgs(bool windowVisible, bool notifyIcon)
        {
            this.WindowVisible = windowVisible;
            this.NotifyIcon = notifyIcon;
        }
    }
}
