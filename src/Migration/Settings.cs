using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using FileExchangeService2015.FES;

namespace FileExchangeService2015.Migration
{
    [XmlRoot("settings")]
    public class Settings
    {
        [XmlElement("sendsettings")]
        public SettingList SendSettings { get; set; }
        [XmlElement("receivesettings")]
        public SettingList ReceiveSettings { get; set; }
        [XmlElement("securitysettings")]
        public SecuritySetting SecuritySetting { get; set; }
        [XmlElement("certificatesettings")]
        public string CertificateSetting { get; set; }
        [XmlElement("lastupdated")]
        public string LastUpdatedValue { get; set; }

        /// <summary>
        /// Moves send and receive folders from settings.xml, relative to the current directory,
        /// into the service. The key is added to the local key list first and is then sent with
        /// every update. Expects sendsettings, receivesettings and securitysettings to be present,
        /// since each is dereferenced without a check. Folders the service did not take stay in
        /// the file for the next run, and false is returned.
        /// </summary>
        public static bool MigrateSettings()
        {
            if (System.IO.File.Exists("settings.xml"))
            {
                FileExchangeService feService = new FileExchangeService();
                Settings settings = Settings.FromXml(System.IO.File.ReadAllText("settings.xml"));
                FileExchangeService2015.Settings.AddSettingArray("FEKey", settings.SecuritySetting.FEKey, ',', true);
                List<Setting> migrated = new List<Setting>();

                foreach (Setting s in settings.SendSettings.SettingsList)
                {
                    try
                    {
                        // Create settings
                        FileExchangeService2015.FES.TransferSetting ts = new TransferSetting();
                        ts.Mode = "SEND";
                        ts.DelayUntilTransfer = "";
                        // Every migrated folder is sent with Id 0, whatever the old file
                        // contained.
                        ts.Id = 0;
                        ts.MessageType = s.MessageType;
                        ts.MinimumFileAgeMS = 0;
                        ts.Path = s.Path;
                        // 30000 ms gives a sweep every 30 s. A minimum file age of 0 means files
                        // are picked up on the first sweep that sees them.
                        ts.SweepIntervalMS = 30000;

                        // A failed update skips only this folder. The loop continues with the next
                        // one.
                        feService.UpdateTransferSetting(settings.SecuritySetting.FEKey, ts);
                        migrated.Add(s);
                    }
                    catch (Exception)
                    {
                        // Do nothing in case no connect can be made.
                    }
                }
                foreach (Setting s in settings.ReceiveSettings.SettingsList)
                {
                    try
                    {
                        // Create settings
                        FileExchangeService2015.FES.TransferSetting ts = new TransferSetting();
                        ts.Mode = "RECEIVE";
                        ts.DelayUntilTransfer = "";
                        ts.Id = 0;
                        ts.MessageType = s.MessageType;
                        ts.MinimumFileAgeMS = 0;
                        ts.Path = s.Path;
                        ts.SweepIntervalMS = 30000;

                        feService.UpdateTransferSetting(settings.SecuritySetting.FEKey, ts);
                        migrated.Add(s);
                    }
                    catch (Exception)
                    {
                        // Do nothing in case no connect can be made.
                    }
                }
                // The file goes once every folder is in the service; otherwise it keeps only the
                // folders still to move, so none is sent twice.
                settings.SendSettings.SettingsList.RemoveAll(migrated.Contains);
                settings.ReceiveSettings.SettingsList.RemoveAll(migrated.Contains);
                if (settings.SendSettings.SettingsList.Count + settings.ReceiveSettings.SettingsList.Count == 0)
                    System.IO.File.Delete("settings.xml");
                else
                {
                    using (StreamWriter writer = new StreamWriter("settings.xml"))
                        new XmlSerializer(typeof(Settings)).Serialize(writer, settings);
                    return false;
                }
            }

            return true;
        }


        public static Settings FromXml(string Xml)
        {
            return (Settings)FromXml(Xml, typeof(Settings));
        }
        public static object FromXml(string Xml, Type ObjType)
        {
            XmlSerializer ser = new XmlSerializer(ObjType);
            StringReader sr = new StringReader(Xml);
            XmlTextReader xmlReader = new XmlTextReader(sr);
            // DTDs are rejected, so the file cannot pull in entity definitions.
            xmlReader.DtdProcessing = DtdProcessing.Prohibit;
            object obj = ser.Deserialize(xmlReader);

            xmlReader.Close(); sr.Close();

            return obj;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class SettingList
    {
        [XmlElement("setting")]
        public List<Setting> SettingsList { get; set; }

        public SettingList()
        {
            // The list starts empty, so an element with no setting children iterates zero times.
            SettingsList = new List<Setting>();
        }
    }

    public class Setting
    {
        [XmlAttribute("type")]
        public string MessageType { get; set; }
        [XmlAttribute("path")]
        public string Path { get; set; }
    }

    public class SecuritySetting
    {
        [XmlElement("key")]
        public string FEKey { get; set; }
    }
}
