namespace FileExchangeService2015
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Configuration;

    /// <summary>
    /// Extended static settings class - providing access to getting and posting settings
    /// </summary>
    public static class Settings
    {
        // ============================= FIELDS AND VARIABLES ============================= //
        private static System.Configuration.Configuration cfg;      // Configuration file
        // ============================= CONFIGURATION FILE ============================= //
        /// <summary>
        /// Gets the configuration file
        /// </summary>
        private static System.Configuration.Configuration ConfigurationFile {
            get {
                // Opened once and cached for the process, so edits made to the file by other
                // processes after the first read are not seen by GetSetting.
                if(cfg == null) cfg = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None); // Create configuration file structure
                return cfg;                                             // Return configuration file
            }
        }
        // ============================= PUBLIC FUNCTIONS ============================= //
        // ========================= GET SETTINGS ========================= //
        /// <summary>
        /// Gets all settings as a string (one setting per line delimited by LF, key and value delimited by TAB)
        /// </summary>
        /// <returns>Returns a string with all settings</returns>
        public static string GetSettings() {
            string sList = "";      // Setholder for list
            // Unlike GetSetting, this opens a fresh copy each time, so values set without SaveNow
            // are missing from the result.
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None); // Open configuration
            foreach(string key in config.AppSettings.Settings.AllKeys) { // For each setting in the config file
                try {                                                   // Could fail if the configuration file is buggy
                    // Format is "key\tvalue" joined by '\n', e.g. "a\t1\nb\t2"; keys or values
                    // containing a tab or newline cannot round-trip through StoreSettings.
                    sList += (sList == "" ? "" : "\n") + key + "\t" + config.AppSettings.Settings[key].Value; // Add key value pair to the end of the list
                } catch {}                                              // Do nothing on an exception
            }                                                       // End of loop
            return sList;                                           // Return the settings
        }
        // ========================= STORE SETTINGS ========================= //
        /// <summary>
        /// Stores settings that has been encoded with "GetSettings()" in this class
        /// </summary>
        /// <param name="settings">Settings that has been encoded previously with "GetSettings()"</param>
        public static void StoreSettings(string settings) {
            try {                               // Could fail, if bad encoding
                // A line with no tab, such as the one an empty export gives, is skipped.
                string[] lines = settings.Split('\n');   // Split lines
                foreach(string line in lines) { // For each line
                    string[] splits = line.Split('\t'); // Get key and value pair
                    if(splits.Length > 1) SetSetting(splits[0], splits[1], false); // Set setting
                }                               // End of foreach loop
                SaveSettingsNow();              // Save settings
            }                                   // Do nothing on exception
            catch {}
        }
        // ========================= GET / SET ARRAY SETTING ========================= //
        /// <summary>
        /// Gets a setting as an array of strings
        /// </summary>
        /// <param name="Token">Settings key</param>
        /// <param name="Sep">Seperator char</param>
        /// <returns>Array of strings</returns>
        public static string[] GetArraySetting(string Token, char Sep) {
            // A missing setting yields "", which splits to one empty item, not to an empty array.
            return GetSetting(Token).Split(Sep);        // Get setting and return as split array
        }
        /// <summary>
        /// Gets a setting from the configuration file
        /// </summary>
        /// <param name="Token">Settings key</param>
        /// <returns>Setting value, or blank if not found</returns>
        public static string GetSetting(string Token) {        
            // Resolve application level storage of settings in the .config file
            int Retries = 100;                                  // Number of retries
            string res;                                         // String result
            while (true) {                                      // While not specified otherwise
                try {                                           // Catch exceptions
                    // A stored empty value and a missing key both return "", so callers cannot
                    // tell them apart.
                    if (ConfigurationFile.AppSettings.Settings[Token] != null) { // If the setting exists
                        res = ConfigurationFile.AppSettings.Settings[Token].Value; // Get value from the configuration file
                        break;                                      // Break while loop
                    }                                               // End of check for settings
                    else { res = ""; break; }                       // If the setting was not found, return blank and break loop
                }                                               // End of try block
                catch {                                         // On failure (eg. when the resource is locked)
                    Retries--;                                      // Decrease retries
                    // Up to 99 sleeps of 10 ms, so roughly one second at most before giving up and
                    // returning "".
                    if (Retries > 0) System.Threading.Thread.Sleep(10); // Sleep a short while
                    else { res = ""; break; }                       // If no retries left, return blank setting and break loop
                }                                               // End of catch clause
            }                                               // End of while loop
            return res;                                     // Return result
        }                                               // End of function
        /// <summary>
        /// Gets a setting from the configuration file
        /// </summary>
        /// <param name="Token">Settings key</param>
        /// <param name="DefaultValue">Default value</param>
        /// <returns>Setting value, or the default value if not found</returns>
        public static string GetSetting(string Token, string DefaultValue) {
            string s = GetSetting(Token);               // Get the setting
            // s is never null here, so the null test has no effect; the default also replaces a
            // stored empty value.
            if(s == "" || s == null) return DefaultValue; // If the setting is invalid - return the default value
            else return s;                              // Return the setting
        }
        /// <summary>
        /// Adds a setting value to an array settings in the configuration file
        /// </summary>
        /// <param name="Token">Settings key</param>
        /// <param name="Value">Value to add</param>
        /// <param name="Sep">Seperator char</param>
        /// <param name="SaveNow">True to save now</param>
        public static void AddSettingArray(string Token, string Value, char Sep, bool SaveNow) {
            System.Collections.Generic.List<string> Items;  // Items holder
            // When the setting is missing this list starts as [""]; the empty item adds nothing
            // to the joined text, so adding "x" stores "x".
            Items = GetArraySetting(Token, Sep).ToList(); // Get array setting and convert to list
            // Duplicates are not added; the comparison is ordinal and case-sensitive.
            if(!Items.Contains(Value)) Items.Add(Value);// If the item does not exist, add it
            string rs = "";                             // String holder
            foreach(string i in Items) {                // For each item
                rs += (rs == "" ? "" : Sep.ToString()) + i; // Add the item (seperated by sep when needed)
            }                                           // End of loop
            SetSetting(Token, rs, SaveNow);             // Save the settins array
        }
        /// <summary>
        /// Removes a setting value from an array settings in the configuration file
        /// </summary>
        /// <param name="Token">Settings key</param>
        /// <param name="Value">Value to remove</param>
        /// <param name="Sep">Seperator char</param>
        /// <param name="SaveNow">True to save now</param>
        public static void RemoveSettingArray(string Token, string Value, char Sep, bool SaveNow) {
            System.Collections.Generic.List<string> Items;  // Items holder
            Items = GetArraySetting(Token, Sep).ToList(); // Get array setting and convert to list
            // Remove deletes only the first match, so earlier duplicates written by hand stay.
            if(Items.Contains(Value)) Items.Remove(Value); // If the item does exist, remove it
            string rs = "";                             // String holder
            foreach(string i in Items) {                // For each item
                rs += (rs == "" ? "" : Sep.ToString()) + i; // Add the item (seperated by sep when needed)
            }                                           // End of loop
            SetSetting(Token, rs, SaveNow);             // Save the settins array
        }
        // ========================= SET SETTING ========================= //
        /// <summary>
        /// Sets a setting to the configuration file
        /// </summary>
        /// <param name="token">Settings key</param>
        /// <param name="value">Value to save</param>
        /// <param name="SaveNow">True to save now</param>
        public static void SetSetting(string token, string value, bool SaveNow) {
            // Resolve application level storage of settings in the .config file
            int Retries = 100;              // Number of retries
            bool changed = false;           // Set once the value differs, so a retry after a failed save saves again
            // Read-only waits: 99 sleeps of 50 ms, about five seconds, then the value is silently
            // not stored.
            while (true) {                  // While not specified otherwise
                try {                       // Catch exceptions
                    // Check if configuration file is read-only
                    if (ConfigurationFile.AppSettings.IsReadOnly()) {   // If the file is read-only
                        Retries--;              // Decrease number of retries   
                        if (Retries > 0) { System.Threading.Thread.Sleep(50); continue; } // Sleep for a short while and retry
                        else break;             // Break while loop
                    }                           // End of check for read-only settings
                    // Unchanged values skip the write, so SaveNow does not save in that case, even
                    // if earlier edits are still pending.
                    if (changed || GetSetting(token) != value) { // If the setting was an update
                        changed = true;
                        // Remove-then-Add is needed because Add on an existing key appends to the
                        // value rather than replacing it.
                        ConfigurationFile.AppSettings.Settings.Remove(token); // Remove old setting
                        ConfigurationFile.AppSettings.Settings.Add(token, value); // Add new setting
                        // With SaveNow false the change lives only in the cached configuration
                        // until SaveSettingsNow or a later save.
                        if(SaveNow) ConfigurationFile.Save();   // Save configuration file ONLY if especified
                    }                           // End of setting check
                }                           // End of try block
                catch {                     // On failure (eg. when the resource is locked)
                    // On the last failure the loop falls through to break, so the error is
                    // swallowed and the caller is not told.
                    Retries--;                  // Decrease number of retries   
                    if (Retries > 0) { System.Threading.Thread.Sleep(50); continue; } // Sleep for a short while and retry
                }                           // End of catch cluase
                break;                              // Break while loop
            }                               // End of while loop
        }
        // ========================= SAVE SETTING ========================= //
        /// <summary>
        /// Force save configuration file right now
        /// </summary>
        public static void SaveSettingsNow() {
            // Writes every pending in-memory change, including those made with SaveNow false;
            // unlike SetSetting, exceptions here reach the caller.
            ConfigurationFile.Save();       // Save configuration file
        }
    }
}
