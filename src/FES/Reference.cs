namespace FileExchangeService2015.FES {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="TransferSetting", Namespace="http://schemas.datacontract.org/2004/07/FileExchangeWebService.Classes")]
    public partial class TransferSetting : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DelayUntilTransferField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FEKeyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MessageTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int MinimumFileAgeMSField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ModeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PathField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int SweepIntervalMSField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DelayUntilTransfer {
            get {
                return this.DelayUntilTransferField;
            }
            set {
                if ((object.ReferenceEquals(this.DelayUntilTransferField, value) != true)) {
                    this.DelayUntilTransferField = value;
                    this.RaisePropertyChanged("DelayUntilTransfer");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FEKey {
            get {
                return this.FEKeyField;
            }
            set {
                if ((object.ReferenceEquals(this.FEKeyField, value) != true)) {
                    this.FEKeyField = value;
                    this.RaisePropertyChanged("FEKey");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Id {
            get {
                return this.IdField;
            }
            set {
                if ((this.IdField.Equals(value) != true)) {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MessageType {
            get {
                return this.MessageTypeField;
            }
            set {
                if ((object.ReferenceEquals(this.MessageTypeField, value) != true)) {
                    this.MessageTypeField = value;
                    this.RaisePropertyChanged("MessageType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MinimumFileAgeMS {
            get {
                return this.MinimumFileAgeMSField;
            }
            set {
                if ((this.MinimumFileAgeMSField.Equals(value) != true)) {
                    this.MinimumFileAgeMSField = value;
                    this.RaisePropertyChanged("MinimumFileAgeMS");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Mode {
            get {
                return this.ModeField;
            }
            set {
                if ((object.ReferenceEquals(this.ModeField, value) != true)) {
                    this.ModeField = value;
                    this.RaisePropertyChanged("Mode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Path {
            get {
                return this.PathField;
            }
            set {
                if ((object.ReferenceEquals(this.PathField, value) != true)) {
                    this.PathField = value;
                    this.RaisePropertyChanged("Path");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int SweepIntervalMS {
            get {
                return this.SweepIntervalMSField;
            }
            set {
                if ((this.SweepIntervalMSField.Equals(value) != true)) {
                    this.SweepIntervalMSField = value;
                    this.RaisePropertyChanged("SweepIntervalMS");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="FilesAvailableForDownload", Namespace="http://schemas.datacontract.org/2004/07/FileExchangeWebService.Classes")]
    public partial class FilesAvailableForDownload : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int[] FileToClientIdField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int[] FileToClientId {
            get {
                return this.FileToClientIdField;
            }
            set {
                if ((object.ReferenceEquals(this.FileToClientIdField, value) != true)) {
                    this.FileToClientIdField = value;
                    this.RaisePropertyChanged("FileToClientId");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="FileDownload", Namespace="http://schemas.datacontract.org/2004/07/FileExchangeWebService.Classes")]
    public partial class FileDownload : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] BinaryField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FileNameField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Binary {
            get {
                return this.BinaryField;
            }
            set {
                if ((object.ReferenceEquals(this.BinaryField, value) != true)) {
                    this.BinaryField = value;
                    this.RaisePropertyChanged("Binary");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileName {
            get {
                return this.FileNameField;
            }
            set {
                if ((object.ReferenceEquals(this.FileNameField, value) != true)) {
                    this.FileNameField = value;
                    this.RaisePropertyChanged("FileName");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="FEApplication", Namespace="http://schemas.datacontract.org/2004/07/FileExchangeWebService.Classes")]
    public partial class FEApplication : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class FileExchangeServiceClient : System.ServiceModel.ClientBase<FileExchangeService2015.FES.IFileExchangeService>, FileExchangeService2015.FES.IFileExchangeService {
        
        public FileExchangeServiceClient() {
        }
        
        public FileExchangeServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public FileExchangeServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FileExchangeServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FileExchangeServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string FileUpload(string FEKey, byte[] Binary, string MessageType, string FileName, string Path) {
            return base.Channel.FileUpload(FEKey, Binary, MessageType, FileName, Path);
        }
        
        public string FileSetAsDownloaded(string FEKey, int FileToClientId) {
            return base.Channel.FileSetAsDownloaded(FEKey, FileToClientId);
        }
        
        public int ValidateSecurityKey(string FEKey) {
            return base.Channel.ValidateSecurityKey(FEKey);
        }
        
        public FileExchangeService2015.FES.FilesAvailableForDownload FilesAvailableForDownload(string FEKey, string MessageType) {
            return base.Channel.FilesAvailableForDownload(FEKey, MessageType);
        }
        
        public FileExchangeService2015.FES.FileDownload FileDownload(string FEKey, int FileToClientId) {
            return base.Channel.FileDownload(FEKey, FileToClientId);
        }
        
        public FileExchangeService2015.FES.FEApplication UpdateFEApplicationVersion(long OldAppVersion) {
            return base.Channel.UpdateFEApplicationVersion(OldAppVersion);
        }
        
        public void SaveFEApplicationException(string MethodName, string ErrorMessage, string StackTrace) {
            base.Channel.SaveFEApplicationException(MethodName, ErrorMessage, StackTrace);
        }
        
        public void SaveFEServiceException(string MethodName, string ErrorMessage, string StackTrace) {
            base.Channel.SaveFEServiceException(MethodName, ErrorMessage, StackTrace);
        }
        
        public FileExchangeService2015.FES.TransferSetting[] TransferSettings_Get(string FEKey, string Mode) {
            return base.Channel.TransferSettings_Get(FEKey, Mode);
        }
        
        public int TransferSettings_Update(string FEKey, FileExchangeService2015.FES.TransferSetting ts) {
            return base.Channel.TransferSettings_Update(FEKey, ts);
        }
        
        public bool TransferSettings_Delete(string FEKey, FileExchangeService2015.FES.TransferSetting ts) {
            return base.Channel.TransferSettings_Delete(FEKey, ts);
        }
        
        public void TransferSettings_UpdateStatus(string FEKey, int settingsId, string status) {
            base.Channel.TransferSettings_UpdateStatus(FEKey, settingsId, status);
        }
        
        public string GetAccountNameFromFEKey(string FEKey) {
            return base.Channel.GetAccountNameFromFEKey(FEKey);
        }
        
        public string[] MessageTypes_Get(string FEKey) {
            return base.Channel.MessageTypes_Get(FEKey);
        }
    }
}
