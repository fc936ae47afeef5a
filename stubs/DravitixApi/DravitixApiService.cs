// Stand-in for the Dravitix web service, which can't be had here: serves GarreLor's own
// DravitixApi contract with WCF, from the account data in accounts.xml, and writes the
// submitted fax jobs into numbered folders under an outbox folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Xml.Linq;
using GarreLor.DravitixApi;

namespace DravitixApiStub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DravitixApiService : IDravitixApi
    {
        public const string DefaultAddress = "http://localhost:8733/DravitixApi.svc";

        private readonly XElement accounts;
        private readonly string outbox;
        private readonly Dictionary<long, XElement> sessions = new Dictionary<long, XElement>();
        private long lastHandle;

        public DravitixApiService(string accountsFile, string outboxFolder)
        {
            accounts = XElement.Load(accountsFile);
            outbox = outboxFolder;
        }

        public static ServiceHost Open(string address, string accountsFile, string outboxFolder)
        {
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            var host = new ServiceHost(new DravitixApiService(accountsFile, outboxFolder), new Uri(address));
            host.AddServiceEndpoint(typeof(IDravitixApi), binding, "");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : DefaultAddress;
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string outboxFolder = Path.Combine(folder, "outbox");

            ServiceHost host = Open(address, Path.Combine(folder, "accounts.xml"), outboxFolder);
            Console.WriteLine("Stand-in Dravitix web service at {0}; submitted jobs go to {1}", address, outboxFolder);
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            host.Close();
        }

        public long? Authenticate(string userId, string authString, string application)
        {
            XElement user = accounts.Elements("User").FirstOrDefault(u => string.Equals((string)u.Attribute("Id"), userId, StringComparison.OrdinalIgnoreCase));
            if (user == null) return null;

            byte[] hash = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(((string)user.Attribute("Id") + (string)user.Attribute("Password")).ToLower()));
            if (BitConverter.ToString(hash).Replace("-", "") != authString) return null;

            lock (sessions)
            {
                sessions[++lastHandle] = user;
                return lastHandle;
            }
        }

        private XElement sessionUser(long apiHandle)
        {
            lock (sessions)
            {
                XElement user;
                return sessions.TryGetValue(apiHandle, out user) ? user : null;
            }
        }

        private XElement knownUser(long apiHandle)
        {
            return sessionUser(apiHandle) ?? throw new FaultException("Unknown API handle");
        }

        public DravitixUser GetDravitixUser(long apiHandle)
        {
            XElement user = knownUser(apiHandle);
            return new DravitixUser { Id = (string)user.Attribute("Id"), Company = (string)user.Attribute("Company") };
        }

        public bool AreSoftwareUpdatesAvailable(string application, int version)
        {
            return accounts.Elements("Software").Any(s => (string)s.Attribute("Application") == application && (int)s.Attribute("Version") > version);
        }

        public ClientDetails[] GetClients(long apiHandle)
        {
            return knownUser(apiHandle).Elements("Client").Select(c => new ClientDetails
            {
                Autocode = (long)c.Attribute("Autocode"),
                FirstName = (string)c.Attribute("FirstName"),
                LastName = (string)c.Attribute("LastName"),
                Fax = (string)c.Attribute("Fax")
            }).ToArray();
        }

        public ClientGroupDetails[] GetClientGroups(long apiHandle)
        {
            return knownUser(apiHandle).Elements("Group").Select(g => new ClientGroupDetails
            {
                Autocode = (long)g.Attribute("Autocode"),
                Name = (string)g.Attribute("Name")
            }).ToArray();
        }

        public ClientGroupMapDetails[] GetClientGroupMappings(long apiHandle)
        {
            return knownUser(apiHandle).Elements("Map").Select(m => new ClientGroupMapDetails
            {
                GroupCode = (long)m.Attribute("GroupCode"),
                ClientCode = (long)m.Attribute("ClientCode")
            }).ToArray();
        }

        public dravitix_webservice_response SubmitFaxJob(long apiHandle, recipientDetails[] recipients, byte[][] faxes, short fileCount, DateTime sendTime)
        {
            XElement user = sessionUser(apiHandle);
            if (user == null) return refused(1, "Unknown API handle");
            if (recipients == null || recipients.Length == 0) return refused(2, "No recipients");
            if (faxes == null || faxes.Length == 0) return refused(3, "No fax pages");

            string jobFolder;
            int job = 1;
            lock (sessions)
            {
                while (Directory.Exists(Path.Combine(outbox, job.ToString()))) job++;
                jobFolder = Directory.CreateDirectory(Path.Combine(outbox, job.ToString())).FullName;
            }

            for (int i = 0; i < faxes.Length; i++)
            {
                File.WriteAllBytes(Path.Combine(jobFolder, string.Format("page{0}.tif", i)), faxes[i]);
            }
            File.WriteAllLines(Path.Combine(jobFolder, "recipients.txt"),
                new[] { string.Format("user={0} sendTime={1:s} fileCount={2}", (string)user.Attribute("Id"), sendTime, fileCount) }
                .Concat(recipients.Select(r => string.Format("{0}\t{1}", r.clientCode, r.toAddress))));

            return new dravitix_webservice_response { ResponseValue = 0, ResponseString = "OK", Parameter1 = job.ToString() };
        }

        private static dravitix_webservice_response refused(int value, string reason)
        {
            return new dravitix_webservice_response { ResponseValue = value, ResponseString = reason };
        }
    }
}
