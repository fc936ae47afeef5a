using GarreLor.DravitixApi;

namespace GarreLor
{
    /// <summary>
    /// A contact of the address book, as the send window lists it
    /// </summary>
    public class ContainerClients
    {
        public ClientDetails Client { get; set; }
    }

    /// <summary>
    /// A recipient of the fax job, as the send window lists it
    /// </summary>
    public class ContainerRecipients
    {
        public long ClientCode { get; set; }
        public string ClientName { get; set; }
        public string ToAddress { get; set; }
    }
}
