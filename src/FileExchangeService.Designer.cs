namespace FileExchangeService2015
{
    using System;
    using System.Linq;
    using System.ServiceModel;
    
    
    /// <summary>
    /// Communication facility for the File Exchange Service
    /// </summary>
    public class FileExchangeService
    {
        
        /// <summary>
        /// SecurityKeyValidated delegate
        /// </summary>
        /// <param name="success">Security key OK</param>
        public delegate void SecurityKeyValidated(bool success);
        /// <summary>
        /// Asynchronous call to validate the security key for the File Exchange Service
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <param name="callback">Callback on result</param>
        public void ValidateSecurityKeyAsync(string FEKey, SecurityKeyValidated callback) {
            if(callback == null) // Doublecheck null callback
            throw new Exception("Callback must be specified");     // Throw exception if no callback
            System.Threading.Thread t = null;       // Create thread
            t = new System.Threading.Thread(        // Create thread
            delegate() {                                // Create new anonymous delegate starting with no parameters
                int i;                          // Integer result
                i = ValidateSecurityKey(FEKey); // Validate security key
                callback(i > 0);                // Invoke callback on the result
            });                                     // End of delegate
            t.Start();      // Start the threaded action
        }
        /// <summary>
        /// Validates the security key
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <returns>A positive value if the key is valid, otherwise 0</returns>
        public int ValidateSecurityKey(string FEKey) {
            try {
                FileExchangeService2015.FES.FileExchangeServiceClient s;    // Communication client
                s = CreateFileExchangeServiceClient();      // Create communication client
                return s.ValidateSecurityKey(FEKey);        // Validate security key
            }
            catch {     // Some exception occured while handling request
                return 0;   // Security key not valid, since service could not complete the request
            }
        }
        /// <summary>
        /// AccountNameFromSecurityKey delegate
        /// </summary>
        /// <param name="name">Name from FE key</param>
        public delegate void AccountNameFromSecurityKey(string name);
        /// <summary>
        /// Gets the account name from the security key
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <param name="callback">Callback on result</param>
        public void GetAccountNameFromFEKeyAsync(string FEKey, AccountNameFromSecurityKey callback) {
            if(callback == null) // Doublecheck null callback
            throw new Exception("Callback must be specified");     // Throw exception if no callback
            System.Threading.Thread t = null;       // Create thread
            t = new System.Threading.Thread(        // Create thread
            delegate() {                                // Create new anonymous delegate starting with no parameters
                string s;                       // String result
                s = GetAccountNameFromFEKey(FEKey);        // Get account name
                callback(s);                    // Invoke callback on the result
            });                                     // End of delegate
            t.Start();      // Start the threaded action
        }
        /// <summary>
        /// Gets the account name from the security key
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <returns>Account name from the security key</returns>
        public string GetAccountNameFromFEKey(string FEKey) {
            try {
                FileExchangeService2015.FES.FileExchangeServiceClient s;    // Communication client
                s = CreateFileExchangeServiceClient();      // Create communication client
                return s.GetAccountNameFromFEKey(FEKey);    // Get account name from FE key
            }
            catch {     // Some exception occured while handling request
                return null;   // Security key not valid, since service could not complete the request
            }
        }
        /// <summary>
        /// TransferSettingsLoaded delegate
        /// </summary>
        /// <param name="setting">Transfer setting</param>
        /// <param name="error">Error</param>
        public delegate void TransferSettingsLoaded(TransferSettings setting, Exception error);
        /// <summary>
        /// Asynchronous method to load list of transfer settings
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <param name="callback">Callback on result</param>
        public void LoadTransferSetting(string FEKey, TransferSettingsLoaded callback) {
            if(callback == null) // Doublecheck null callback
            throw new Exception("Callback must be specified");     // Throw exception if no callback
            System.Threading.Thread t = null;       // Create thread
            t = new System.Threading.Thread(        // Create thread
            delegate() {                                // Create new anonymous delegate starting with no parameters
                try {                           // Exception catch clause
                    TransferSettings ts;        // Transfer settings
                    ts = LoadTransferSetting(FEKey); // Load transfer setting
                    callback(ts, null);         // Invoke callback on the result
                }                               // End of try clause
                catch(Exception ex) {           // Exception clause
                    callback(null, ex);         // Invoke callback on exception
                }                               // End of catch clause
            });                                     // End of delegate
            t.Start();      // Start the threaded action
        }
        /// <summary>
        /// Loads a list of transfer settings
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <returns>List with transfer settings</returns>
        public TransferSettings LoadTransferSetting(string FEKey) {
            try {
                TransferSettings ts;                        // Define transfer settings
                ts = new TransferSettings();                // Create transfer settings instance
                FileExchangeService2015.FES.FileExchangeServiceClient fes;        // Communication client
                FileExchangeService2015.FES.TransferSetting[] receive;            // Receiving settings
                FileExchangeService2015.FES.TransferSetting[] send;               // Sending settings
                fes = CreateFileExchangeServiceClient();    // Create communication client
                receive = fes.TransferSettings_Get(FEKey, "RECEIVE"); // Get receiving settings
                send = fes.TransferSettings_Get(FEKey, "SEND"); // Get sending settings
                if(receive != null && receive.Length > 0)   // If there are receiving settings
                ts.ReceiveSettings = receive.ToList();      // Add receiving settings
                else                                        // If there are no receiving settings
                ts.ReceiveSettings = new System.Collections.Generic.List<FileExchangeService2015.FES.TransferSetting>(); // Create empty list
                if(send != null && send.Length > 0)         // If there are sending settings
                ts.SendSettings = send.ToList();            // Add sending settings
                else                                        // If there are no sending settings
                ts.SendSettings = new System.Collections.Generic.List<FileExchangeService2015.FES.TransferSetting>(); // Create empty list
                ts.FEKey = FEKey;                           // Store the key
                return ts;                                  // Return transfer settings
            }                               // End of try block
            catch(Exception ex) {           // Exception catch clause
                throw ex;                   // Rethrow the exception
            }                               // End of catch clause
        }
        /// <summary>
        /// TransferSettingEventHandler delegate
        /// </summary>
        /// <param name="setting">Transfer setting</param>
        /// <param name="error">Any error that might have occured</param>
        public delegate void TransferSettingEventHandler(FileExchangeService2015.FES.TransferSetting setting, Exception error);
        /// <summary>
        /// Asynchronous method to update a file exchange transfer setting
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <param name="ts">Transfer setting</param>
        /// <param name="callback">Callback on result</param>
        public void UpdateTransferSetting(string FEKey, FileExchangeService2015.FES.TransferSetting ts, TransferSettingEventHandler callback) {
            if(callback == null) // Doublecheck null callback
            throw new Exception("Callback must be specified");     // Throw exception if no callback
            System.Threading.Thread t = null;       // Create thread
            t = new System.Threading.Thread(        // Create thread
            delegate() {                                // Create new anonymous delegate starting with no parameters
                try {                           // Exception catch clause
                    FileExchangeService2015.FES.TransferSetting tss;  // Transfer setting
                    tss = UpdateTransferSetting(FEKey, ts); // Update transfer setting
                    callback(tss, null);        // Invoke callback on the result
                }                               // End of try clause
                catch(Exception ex) {           // Exception clause
                    callback(null, ex);         // Invoke callback on exception
                }                               // End of catch clause
            });                                     // End of delegate
            t.Start();      // Start the threaded action
        }
        /// <summary>
        /// Updates a file exchange transfer setting
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <param name="ts">Transfer setting</param>
        /// <returns>An updated transfer setting</returns>
        public FileExchangeService2015.FES.TransferSetting UpdateTransferSetting(string FEKey, FileExchangeService2015.FES.TransferSetting ts) {
            try {
                FileExchangeService2015.FES.FileExchangeServiceClient fes;    // Communication client
                fes = CreateFileExchangeServiceClient();            // Create communication client
                ts.FEKey = FEKey;                                   // Add the key to the transfer setting
                ts.Id = fes.TransferSettings_Update(FEKey, ts);     // Update the transfer settings object on the exchange service id
                return ts;                                          // Return the transfer settings
            }                               // End of try block
            catch(Exception ex) {           // Exception catch clause
                throw ex;                   // Rethrow the exception
            }                               // End of catch clause
        }
        /// <summary>
        /// TransferSettingDeletedEventHandler delegate
        /// </summary>
        /// <param name="setting">Transfer setting</param>
        /// <param name="success">Success</param>
        /// <param name="error">Error</param>
        public delegate void TransferSettingDeletedEventHandler(FileExchangeService2015.FES.TransferSetting setting, bool success, Exception error);
        /// <summary>
        /// Asynchronous method to delete a file exchange transfer setting
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <param name="ts">Transfer setting</param>
        /// <param name="callback">Callback on result</param>
        public void DeleteTransferSetting(string FEKey, FileExchangeService2015.FES.TransferSetting ts, TransferSettingDeletedEventHandler callback) {
            if(callback == null) // Doublecheck null callback
            throw new Exception("Callback must be specified");     // Throw exception if no callback
            System.Threading.Thread t = null;       // Create thread
            t = new System.Threading.Thread(        // Create thread
            delegate() {                                // Create new anonymous delegate starting with no parameters
                try {                           // Exception catch clause
                    bool success;               // Boolean result
                    success = DeleteTransferSetting(FEKey, ts);     // Delete the transfer setting
                    callback(ts, success, null);    // Invoke callback on the result
                }                               // End of try clause
                catch(Exception ex) {           // Exception clause
                    callback(ts, false, ex);    // Invoke callback on exception
                }                               // End of catch clause
            });                                     // End of delegate
            t.Start();      // Start the threaded action
        }
        /// <summary>
        /// Deletes a file exchange transfer setting
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <param name="ts">Transfer setting</param>
        /// <returns>True if delete is succesful, otherwise false</returns>
        public bool DeleteTransferSetting(string FEKey, FileExchangeService2015.FES.TransferSetting ts) {
            try {
                FileExchangeService2015.FES.FileExchangeServiceClient fes;    // Communication client
                fes = CreateFileExchangeServiceClient();            // Create communication client
                return fes.TransferSettings_Delete(FEKey, ts);      // Delete the transfer setting on the exchange service
            }                               // End of try block
            catch(Exception ex) {           // Exception catch clause
                throw ex;                   // Rethrow the exception
            }                               // End of catch clause
        }
        /// <summary>
        /// SendFileToServerResult delegate
        /// </summary>
        /// <param name="file">File sent</param>
        /// <param name="success">True if the file was sent</param>
        public delegate void SendFileToServerResult(System.IO.FileInfo file, bool success);
        /// <summary>
        /// Asynchronous method to send a file to the server
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <param name="settings">Transfer settings</param>
        /// <param name="file">Source file information</param>
        /// <param name="callback">Callback on result</param>
        public void SendFileToServer(string FEKey, FileExchangeService2015.FES.TransferSetting settings, System.IO.FileInfo file, SendFileToServerResult callback) {
            if(callback == null) // Doublecheck null callback
            throw new Exception("Callback must be specified");     // Throw exception if no callback
            System.Threading.Thread t = null;       // Create thread
            t = new System.Threading.Thread(        // Create thread
            delegate() {                                // Create new anonymous delegate starting with no parameters
                try {                           // Exception catch clause
                    bool success;               // Boolean result
                    success = SendFileToServer(FEKey, settings, file); // Send file
                    callback(file, success);    // Invoke callback on the result
                }                               // End of try clause
                catch(Exception) {              // Exception clause
                    callback(file, false);      // Invoke callback on exception
                }                               // End of catch clause
            });                                     // End of delegate
            t.Start();      // Start the threaded action
        }
        /// <summary>
        /// Sends a file to the server
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <param name="settings">Transfer settings</param>
        /// <param name="file">Source file information</param>
        /// <returns>True if send is succesful, otherwise false</returns>
        public bool SendFileToServer(string FEKey, FileExchangeService2015.FES.TransferSetting settings, System.IO.FileInfo file) {
            try {
                byte[] bytes;                   // Byte content
                bytes = System.IO.File.ReadAllBytes(file.FullName); // Read file content
                FileExchangeService2015.FES.FileExchangeServiceClient fes;                // Communication client
                fes = CreateFileExchangeServiceClient();                    // Create communication client
                fes.FileUpload(FEKey, bytes, settings.MessageType, file.Name, file.FullName); // Upload file
                return true;                    // Return true
            }                               // End of try block
            catch(Exception) {              // Exception catch clause
                throw;                      // Rethrow the exception
            }                               // End of catch clause
        }
        /// <summary>
        /// Gets a list of files available for download
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <param name="settings">Transfer settings</param>
        /// <returns>List of files available for download</returns>
        public FileExchangeService2015.FES.FilesAvailableForDownload GetFilesFromServer(string FEKey, FileExchangeService2015.FES.TransferSetting settings) {
            try {
                FileExchangeService2015.FES.FileExchangeServiceClient fes;        // Communication client
                fes = CreateFileExchangeServiceClient();            // Create communication client
                return fes.FilesAvailableForDownload(FEKey, settings.MessageType); // Get the files available for download of the given type
            }                               // End of try block
            catch(Exception) {              // Exception catch clause
                throw;                      // Rethrow the exception
            }                               // End of catch clause
        }
        /// <summary>
        /// Downloads a file from the server
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <param name="settings">Transfer settings</param>
        /// <param name="id">Id of the file</param>
        /// <returns>Downloaded file</returns>
        public FileExchangeService2015.FES.FileDownload DownloadFileFromServer(string FEKey, FileExchangeService2015.FES.TransferSetting settings, int id) {
            try {
                FileExchangeService2015.FES.FileExchangeServiceClient fes;        // Communication client
                fes = CreateFileExchangeServiceClient();            // Create communication client
                return fes.FileDownload(FEKey, id);                 // Download file from the server
            }                               // End of try block
            catch(Exception) {              // Exception catch clause
                throw;                      // Rethrow the exception
            }                               // End of catch clause
        }
        /// <summary>
        /// Marks an already downloaded file as downloaded on the server
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <param name="settings">Transfer settings</param>
        /// <param name="id">Id of the file</param>
        /// <returns>On success it returns null, otherwise an error code</returns>
        public string MarkFileAsDownloaded(string FEKey, FileExchangeService2015.FES.TransferSetting settings, int id) {
            try {
                FileExchangeService2015.FES.FileExchangeServiceClient fes;        // Communication client
                fes = CreateFileExchangeServiceClient();            // Create communication client
                return fes.FileSetAsDownloaded(FEKey, id);          // Mark file as downloaded on the server
            }                               // End of try block
            catch(Exception) {              // Exception catch clause
                throw;                      // Rethrow the exception
            }                               // End of catch clause
        }
        /// <summary>
        /// Asynchronous method to update the status of a transfer setting
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <param name="settings">Transfer settings</param>
        /// <param name="status">Status</param>
        /// <param name="callback">Callback on result</param>
        public void TransferSettingsUpdateStatus(string FEKey, FileExchangeService2015.FES.TransferSetting settings, string status, TransferSettingEventHandler callback) {
            if(callback == null) // Doublecheck null callback
            throw new Exception("Callback must be specified");     // Throw exception if no callback
            System.Threading.Thread t = null;       // Create thread
            t = new System.Threading.Thread(        // Create thread
            delegate() {                                // Create new anonymous delegate starting with no parameters
                try {                           // Exception catch clause
                    bool b;                     // Boolean result
                    b = TransferSettingsUpdateStatus(FEKey, settings, status); // Update status for the transfer setting
                    callback(settings, null);   // Invoke callback on the result
                }                               // End of try clause
                catch(Exception ex) {           // Exception clause
                    callback(settings, ex);     // Invoke callback on exception
                }                               // End of catch clause
            });                                     // End of delegate
            t.Start();      // Start the threaded action
        }
        /// <summary>
        /// Updates the status of a transfer setting
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <param name="settings">Transfer settings</param>
        /// <param name="status">Status</param>
        /// <returns>True on success</returns>
        public bool TransferSettingsUpdateStatus(string FEKey, FileExchangeService2015.FES.TransferSetting settings, string status) {
            try {
                FileExchangeService2015.FES.FileExchangeServiceClient fes;        // Communication client
                fes = CreateFileExchangeServiceClient();    // Create communication client
                fes.TransferSettings_UpdateStatus(FEKey, settings.Id, status); // Update the status of the transfer
                return true;                            // Return true
            }                               // End of try block
            catch(Exception ex) {           // Exception catch clause
                throw ex;                   // Rethrow the exception
            }                               // End of catch clause
        }
        /// <summary>
        /// MessageTypesGot delegate
        /// </summary>
        /// <param name="messageTypes">Message type identifiers</param>
        /// <param name="success">True on success</param>
        /// <param name="error">Any exception that has occured</param>
        public delegate void MessageTypesGot(string[] messageTypes, bool success, Exception error);
        /// <summary>
        /// Asynchronous method to get a list of all message types involved with the file exchange service
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <param name="callback">Callback on result</param>
        public void MessageTypes_Get(string FEKey, MessageTypesGot callback) {
            if(callback == null) // Doublecheck null callback
            throw new Exception("Callback must be specified");     // Throw exception if no callback
            System.Threading.Thread t = null;       // Create thread
            t = new System.Threading.Thread(        // Create thread
            delegate() {                                // Create new anonymous delegate starting with no parameters
                try {                           // Exception catch clause
                    string[] types;             // String array with types
                    types = MessageTypes_Get(FEKey); // Get message type identifiers
                    callback(types, true, null); // Invoke callback on the result
                }                               // End of try clause
                catch(Exception ex) {           // Exception clause
                    callback(null, false, ex);  // Invoke callback on exception
                }                               // End of catch clause
            });                                     // End of delegate
            t.Start();      // Start the threaded action
        }
        /// <summary>
        /// Gets a list of all message types involved with the file exchange service
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <returns>Array of strings containing all message types</returns>
        public string[] MessageTypes_Get(string FEKey) {
            try {
                FileExchangeService2015.FES.FileExchangeServiceClient fes;        // Communication client
                fes = CreateFileExchangeServiceClient();    // Create communication client
                return fes.MessageTypes_Get(FEKey);         // Get message type identifiers
            }                               // End of try block
            catch(Exception ex) {           // Exception catch clause
                throw ex;                   // Rethrow the exception
            }                               // End of catch clause
        }
        /// <summary>
        /// Logs an application exception to the server
        /// </summary>
        /// <param name="FEKey">File Exchange service key</param>
        /// <param name="settings">Transfer settings</param>
        /// <param name="error">Error exception</param>
        public void LogException(string FEKey, FileExchangeService2015.FES.TransferSetting settings, Exception error) {
            try {
                FileExchangeService2015.FES.FileExchangeServiceClient fes;        // Communication client
                fes = CreateFileExchangeServiceClient();    // Create communication client
                fes.SaveFEApplicationException(/* SecurityKey */ "", /* ErrorMessage */ "TSID=\"" + settings.Id + "\", PATH=\"" + settings.Path + "\", MODE=\"" + settings.Mode + "\"\r\n\r\n" + error.Message, error.StackTrace != null ? error.StackTrace : "[NO STACK AVAILABLE]"); // Log the exception 
            }                               // End of try block
            catch(Exception) {              // Exception catch clause
            }                               // End of catch clause
        }
        /// <summary>
        /// Creates a file exchange service communication client
        /// </summary>
        /// <returns>File exchange service communication client</returns>
        private FileExchangeService2015.FES.FileExchangeServiceClient CreateFileExchangeServiceClient() {
            return new FileExchangeService2015.FES.FileExchangeServiceClient(
            new WSHttpBinding(SecurityMode.Transport) {
                ProxyAddress = null, 
                ReceiveTimeout = new System.TimeSpan(5,0,0),
                MaxReceivedMessageSize = Int32.MaxValue,
                MaxBufferPoolSize = Int32.MaxValue,
                BypassProxyOnLocal = true,
                MessageEncoding = WSMessageEncoding.Mtom, 
                ReaderQuotas = { MaxArrayLength = Int32.MaxValue }
            },
            new EndpointAddress("https://fileexchange.example/FileExchangeService.svc"));
        }
    }
}
