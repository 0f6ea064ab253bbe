/*
 * Declares the WCF service contract that a client proxy uses to exchange files with a remote
 * service. It covers uploading, listing, downloading and marking files as downloaded, reading and
 * changing transfer settings, querying message types and account names, and reporting exceptions
 * and application versions. Most operations take a string FEKey as their first argument, which
 * identifies the caller; the two exception-reporting operations and the version update take none.
 * FileDownload and FileSetAsDownloaded both take the same integer FileToClientId, so one id names
 * one file across both calls.
 */
namespace FileExchangeService2015.FES {
    /// <summary>
    /// WCF binds this interface to an endpoint only when the contract setting of that endpoint in
    /// the application configuration matches this ConfigurationName.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="FES.IFileExchangeService")]
    public interface IFileExchangeService {

        /// <summary>
        /// Each Action and ReplyAction pair sets the SOAP action headers for the request and its
        /// reply, and the service dispatches on these headers. Changing one on this side alone
        /// makes that operation fail. FileUpload sends the whole file as a single byte array inside
        /// one message, so the binding's message size limits cap the file size.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileExchangeService/FileUpload", ReplyAction="http://tempuri.org/IFileExchangeService/FileUploadResponse")]
        string FileUpload(string FEKey, byte[] Binary, string MessageType, string FileName, string Path);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileExchangeService/FileSetAsDownloaded", ReplyAction="http://tempuri.org/IFileExchangeService/FileSetAsDownloadedResponse")]
        string FileSetAsDownloaded(string FEKey, int FileToClientId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileExchangeService/ValidateSecurityKey", ReplyAction="http://tempuri.org/IFileExchangeService/ValidateSecurityKeyResponse")]
        int ValidateSecurityKey(string FEKey);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileExchangeService/FilesAvailableForDownload", ReplyAction="http://tempuri.org/IFileExchangeService/FilesAvailableForDownloadResponse")]
        FilesAvailableForDownload FilesAvailableForDownload(string FEKey, string MessageType);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileExchangeService/FileDownload", ReplyAction="http://tempuri.org/IFileExchangeService/FileDownloadResponse")]
        FileDownload FileDownload(string FEKey, int FileToClientId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileExchangeService/UpdateFEApplicationVersion", ReplyAction="http://tempuri.org/IFileExchangeService/UpdateFEApplicationVersionResponse")]
        FEApplication UpdateFEApplicationVersion(long OldAppVersion);

        /// <summary>
        /// This operation and the other void operations are not marked one-way, so the caller still
        /// waits for a reply. A fault raised by the service surfaces as an exception in the caller.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileExchangeService/SaveFEApplicationException", ReplyAction="http://tempuri.org/IFileExchangeService/SaveFEApplicationExceptionResponse")]
        void SaveFEApplicationException(string MethodName, string ErrorMessage, string StackTrace);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileExchangeService/SaveFEServiceException", ReplyAction="http://tempuri.org/IFileExchangeService/SaveFEServiceExceptionResponse")]
        void SaveFEServiceException(string MethodName, string ErrorMessage, string StackTrace);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileExchangeService/TransferSettings_Get", ReplyAction="http://tempuri.org/IFileExchangeService/TransferSettings_GetResponse")]
        TransferSetting[] TransferSettings_Get(string FEKey, string Mode);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileExchangeService/TransferSettings_Update", ReplyAction="http://tempuri.org/IFileExchangeService/TransferSettings_UpdateResponse")]
        int TransferSettings_Update(string FEKey, TransferSetting ts);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileExchangeService/TransferSettings_Delete", ReplyAction="http://tempuri.org/IFileExchangeService/TransferSettings_DeleteResponse")]
        bool TransferSettings_Delete(string FEKey, TransferSetting ts);

        /// <summary>
        /// Unlike the update and delete operations, which send a whole TransferSetting, this
        /// operation names the setting only by settingsId and passes the new status as a string.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileExchangeService/TransferSettings_UpdateStatus", ReplyAction="http://tempuri.org/IFileExchangeService/TransferSettings_UpdateStatusResponse")]
        void TransferSettings_UpdateStatus(string FEKey, int settingsId, string status);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileExchangeService/GetAccountNameFromFEKey", ReplyAction="http://tempuri.org/IFileExchangeService/GetAccountNameFromFEKeyResponse")]
        string GetAccountNameFromFEKey(string FEKey);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileExchangeService/MessageTypes_Get", ReplyAction="http://tempuri.org/IFileExchangeService/MessageTypes_GetResponse")]
        string[] MessageTypes_Get(string FEKey);
    }
}
