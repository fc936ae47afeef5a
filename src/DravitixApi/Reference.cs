//------------------------------------------------------------------------------
// Service reference to the Dravitix web service (DravitixApi), holding the
// operations and data contracts that GarreLor calls.
//------------------------------------------------------------------------------

namespace GarreLor.DravitixApi {
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    
    [DataContract(Name="DravitixUser", Namespace="http://dravitix.example/api")]
    public partial class DravitixUser {
        
        /// <summary>
        /// Without an explicit Name or Order, DataContractSerializer writes each member under its
        /// property name and in alphabetical order, so renaming a property changes the wire format.
        /// </summary>
        [DataMember]
        public string Id { get; set; }
        
        [DataMember]
        public string Company { get; set; }
    }
    
    [DataContract(Name="recipientDetails", Namespace="http://dravitix.example/api")]
    public partial class recipientDetails {
        
        /// <summary>
        /// The send window's ContainerRecipients carries the same client code and address pair.
        /// </summary>
        [DataMember]
        public long clientCode { get; set; }
        
        [DataMember]
        public string toAddress { get; set; }
    }
    
    [DataContract(Name="dravitix_webservice_response", Namespace="http://dravitix.example/api")]
    public partial class dravitix_webservice_response {
        
        [DataMember]
        public int ResponseValue { get; set; }
        
        [DataMember]
        public string ResponseString { get; set; }
        
        [DataMember]
        public string Parameter1 { get; set; }
    }
    
    [DataContract(Name="ClientDetails", Namespace="http://dravitix.example/api")]
    public partial class ClientDetails {
        
        /// <summary>
        /// On the wire the members go alphabetically as Autocode, Fax, FirstName and LastName, not
        /// in declaration order.
        /// </summary>
        [DataMember]
        public long Autocode { get; set; }
        
        [DataMember]
        public string FirstName { get; set; }
        
        [DataMember]
        public string LastName { get; set; }
        
        [DataMember]
        public string Fax { get; set; }
    }
    
    [DataContract(Name="ClientGroupDetails", Namespace="http://dravitix.example/api")]
    public partial class ClientGroupDetails {
        
        [DataMember]
        public long Autocode { get; set; }
        
        [DataMember]
        public string Name { get; set; }
    }
    
    [DataContract(Name="ClientGroupMapDetails", Namespace="http://dravitix.example/api")]
    public partial class ClientGroupMapDetails {
        
        [DataMember]
        public long GroupCode { get; set; }
        
        [DataMember]
        public long ClientCode { get; set; }
    }
    
    /// <summary>
    /// ConfigurationName is the contract name that endpoint entries in the application config must
    /// use for this client to find them.
    /// </summary>
    [ServiceContract(Namespace="http://dravitix.example/api", ConfigurationName="GarreLor.DravitixApi.IDravitixApi, GarreLor")]
    public interface IDravitixApi {
        
        /// <summary>
        /// A null result means logon failed; the tests expect GlobalTools to leave apiHandle
        /// without a value and DravitixUser null in that case.
        /// </summary>
        [OperationContract]
        long? Authenticate(string userId, string authString, string application);
        
        [OperationContract]
        DravitixUser GetDravitixUser(long apiHandle);
        
        [OperationContract]
        bool AreSoftwareUpdatesAvailable(string application, int version);
        
        /// <summary>
        /// faxes holds one byte array per file, and the caller checks the ResponseValue and
        /// ResponseString of the returned object rather than catching an exception.
        /// </summary>
        [OperationContract]
        dravitix_webservice_response SubmitFaxJob(long apiHandle, recipientDetails[] recipients, byte[][] faxes, short fileCount, System.DateTime sendTime);
        
        /// <summary>
        /// DataStore.refreshData passes apiHandle.Value here, so it must run after a successful
        /// logon, or Value throws InvalidOperationException.
        /// </summary>
        [OperationContract]
        ClientDetails[] GetClients(long apiHandle);
        
        [OperationContract]
        ClientGroupDetails[] GetClientGroups(long apiHandle);
        
        [OperationContract]
        ClientGroupMapDetails[] GetClientGroupMappings(long apiHandle);
    }
    
    public partial class DravitixApiClient : ClientBase<IDravitixApi>, IDravitixApi {
        
        public DravitixApiClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public long? Authenticate(string userId, string authString, string application) {
            // Every method forwards to the channel that ClientBase opens on first use. A service
            // fault or network failure comes back as an exception, which FaxWindow_Loaded and
            // LogonWindow.btnOK_Click catch and show.
            return base.Channel.Authenticate(userId, authString, application);
        }
        
        public DravitixUser GetDravitixUser(long apiHandle) {
            return base.Channel.GetDravitixUser(apiHandle);
        }
        
        public bool AreSoftwareUpdatesAvailable(string application, int version) {
            return base.Channel.AreSoftwareUpdatesAvailable(application, version);
        }
        
        public dravitix_webservice_response SubmitFaxJob(long apiHandle, recipientDetails[] recipients, byte[][] faxes, short fileCount, System.DateTime sendTime) {
            return base.Channel.SubmitFaxJob(apiHandle, recipients, faxes, fileCount, sendTime);
        }
        
        public ClientDetails[] GetClients(long apiHandle) {
            return base.Channel.GetClients(apiHandle);
        }
        
        public ClientGroupDetails[] GetClientGroups(long apiHandle) {
            return base.Channel.GetClientGroups(apiHandle);
        }
        
        public ClientGroupMapDetails[] GetClientGroupMappings(long apiHandle) {
            return base.Channel.GetClientGroupMappings(apiHandle);
        }
    }
}
