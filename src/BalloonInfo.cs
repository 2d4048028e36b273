using System.Windows.Forms;
using IAStorUtil;
namespace IAStorIcon
{
    /// <summary>
    /// Balloon data container
    /// 
    /// Used primarly for the BalloonQueue
    /// </summary>
    public sealed class BalloonInfo
    {


        /// <summary>
        /// This field is only a cache; the icon is derived from Severity each time it is read.
        /// </summary>
        private System.Windows.Forms.ToolTipIcon mIcon;

        /// <summary>
        /// Title to be displayed
        /// </summary>
        public string Title
        {
            get;
            set;
            
        }

        /// <summary>
        /// Icon to be displayed
        /// </summary>
        public System.Windows.Forms.ToolTipIcon Icon        
        {
            // Maps severity to the tray icon: Critical shows Error, Clear shows Info, Warning
            // shows Warning, and anything else shows no icon.
            get
            {
                switch (this.Severity)
                {
                    case EventSeverity.Critical:
                        this.mIcon = ToolTipIcon.Error;
                        break;
                    case EventSeverity.Clear:
                        this.mIcon = ToolTipIcon.Info;
                        break;
                    case EventSeverity.Warning:
                        this.mIcon = ToolTipIcon.Warning;
                        break;
                    default:
                        this.mIcon = ToolTipIcon.None;
                        break;
                }

                return this.mIcon;
            }           
        }

        /// <summary>
        /// Description of the message
        /// </summary>
        public string Description
        {
            get;
            set;
            
        }

        /// <summary>
        /// Severity of the message 
        /// </summary>
        public EventSeverity Severity
        {
            get;
            set;
            
        }

        public BalloonInfo()
        {
        }
    }

}
