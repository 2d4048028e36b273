using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace IAStorUtil.Preferences
{
    public static class SystemPreferencesBuilder
    {
        /// <summary>
        /// The folder of the user's preferences, created when it is missing.
        /// </summary>
        public static string PathToUserFile
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IAStor");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    /// <summary>
    /// The tray icon's preferences, kept as plain XML in NAISettings.xml in the user's
    /// preferences folder.
    /// </summary>
    public class TrayIconSettings
    {
        public bool ShowError { get; set; }

        public bool ShowWarning { get; set; }

        public bool ShowInfo { get; set; }

        public bool ShowIcon { get; set; }

        private static string FilePath
        {
            get { return Path.Combine(SystemPreferencesBuilder.PathToUserFile, "NAISettings.xml"); }
        }

        /// <summary>
        /// Reads the stored preferences; a value that is missing, or a missing file, reads as true.
        /// </summary>
        public static TrayIconSettings Create()
        {
            XElement root = null;
            try
            {
                root = XDocument.Load(FilePath).Root;
            }
            catch (IOException) { }
            catch (XmlException) { }

            return new TrayIconSettings
            {
                ShowError = Read(root, "ShowError"),
                ShowWarning = Read(root, "ShowWarning"),
                ShowInfo = Read(root, "ShowInfo"),
                ShowIcon = Read(root, "ShowIcon")
            };
        }

        private static bool Read(XElement root, string name)
        {
            XElement element = root?.Element(name);
            bool value;
            return element == null || !bool.TryParse(element.Value, out value) || value;
        }

        public void Write()
        {
            new XDocument(new XElement("TrayIconSettings",
                new XElement("ShowError", ShowError),
                new XElement("ShowWarning", ShowWarning),
                new XElement("ShowInfo", ShowInfo),
                new XElement("ShowIcon", ShowIcon))).Save(FilePath);
        }
    }
}
