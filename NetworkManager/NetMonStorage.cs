using System;
using System.IO;
using System.Xml;

namespace NetworkManager
{
    /// <summary>
    /// Keeps the settings in Settings.xml of the data folder, the file that ImportConfig replaces.
    /// </summary>
    public static class NetMonStorage
    {
        private static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Lanritia\\LanritiaICM\\");

        private static readonly string SettingsFile = Path.Combine(DataFolder, "Settings.xml");

        /// <summary>
        /// The saved settings; without a file, the defaults and no targets.
        /// </summary>
        public static NetMonData LoadNetMonData()
        {
            using (var reader = File.Exists(SettingsFile)
                       ? XmlReader.Create(SettingsFile)
                       : XmlReader.Create(new StringReader("<NetMonData><Targets /></NetMonData>")))
            {
                return XmlHelper.Load(reader);
            }
        }

        public static void SaveNetMonData(NetMonData data)
        {
            Directory.CreateDirectory(DataFolder);
            using (var writer = XmlWriter.Create(SettingsFile, new XmlWriterSettings { Indent = true }))
            {
                XmlHelper.Save(data, writer);
            }
        }
    }
}
