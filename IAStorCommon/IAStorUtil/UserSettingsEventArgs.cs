using System;

namespace IAStorUtil.Events
{
    /// <summary>
    /// Tells that the preferences of a user changed.
    /// </summary>
    public class UserSettingsEventArgs : EventArgs
    {
        public string User { get; set; }
    }
}
