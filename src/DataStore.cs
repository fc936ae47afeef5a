using GarreLor.DravitixApi;

namespace GarreLor
{
    /// <summary>
    /// The address book of the logged on user, loaded from the DRAVITIX service
    /// </summary>
    public class DataStore
    {
        private GlobalTools tools;

        public ClientDetails[] clients;
        public ClientGroupDetails[] ClientGroups;
        public ClientGroupMapDetails[] Mappings;

        public DataStore(GlobalTools toolsParam)
        {
            tools = toolsParam;
        }

        public void refreshData()
        {
            clients = tools.dravitix.GetClients(tools.apiHandle.Value);
            ClientGroups = tools.dravitix.GetClientGroups(tools.apiHandle.Value);
            Mappings = tools.dravitix.GetClientGroupMappings(tools.apiHandle.Value);
        }
    }
}
