// Stand-in for the application server that KNmRcefaBD calls over IAppServerService (a host program
// this machine lacks): a ServiceHost over net.tcp, one service instance a session, with providers
// held in memory and no database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        class Provider
        {
            public readonly List<object> Rows = new List<object>();
            public object[] Params;
        }

        // Shared by all sessions, so the data outlives a dropped session.
        static readonly Dictionary<string, Provider> providers = new Dictionary<string, Provider>();

        string user;
        int logins;
        int statements;
        string company;
        readonly List<string> exited = new List<string>();

        void Serve(string operation, string values)
        {
            Console.WriteLine(operation + " " + values);
            if (user == null) throw new FaultException(operation + ": the session has not logged in");
        }

        static Provider Find(string name)
        {
            Provider provider;
            if (!providers.TryGetValue(name, out provider)) throw new FaultException("Unknown provider: " + name);
            return provider;
        }

        /// <summary>
        /// Each item of Delta is appended as a new row, and the provider is created on first use.
        /// Zero errors are reported every time. DataSnap's AS_ApplyUpdates instead applies the
        /// delta's changes to the dataset of an existing provider and counts the rows that fail.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object[] items = (object[])Delta;
            Serve("AS_ApplyUpdates", ProviderName + " " + items.Length + " rows");
            lock (providers)
            {
                Provider provider;
                if (!providers.TryGetValue(ProviderName, out provider)) providers[ProviderName] = provider = new Provider();
                provider.Rows.AddRange(items);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Serve("AS_GetRecords", ProviderName + " count " + Count + " command " + (CommandText == null ? "null" : "'" + CommandText + "'"));
            lock (providers)
            {
                Provider provider = Find(ProviderName);
                // A Count of zero or below gives every row here. In DataSnap's AS_GetRecords, -1
                // asks for all records and zero asks for metadata only.
                object[] rows = (Count > 0 ? provider.Rows.Take(Count) : provider.Rows).ToArray();
                provider.Params = Params;
                RecsOut = rows.Length;
                return rows;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Serve("AS_DataRequest", ProviderName + " " + Data.Length + " items");
            lock (providers) return Data.Concat(new object[] { Find(ProviderName).Rows.Count }).ToArray();
        }

        public object AS_GetProviderNames()
        {
            Serve("AS_GetProviderNames", "");
            // The contract names no known type for this reply, so the names go as one text.
            lock (providers) return string.Join(",", providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Serve("AS_GetParams", ProviderName);
            lock (providers) return Find(ProviderName).Params;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Serve("AS_RowRequest", ProviderName + " " + Row);
            lock (providers) return Find(ProviderName).Rows.Where(r => Equals(r, Row)).ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Serve("AS_Execute", ProviderName + " '" + CommandText + "'");
            lock (providers) Params = Find(ProviderName).Rows.Count;
            OwnerData = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = Convert.ToString(pDataIN[0]);
            Console.WriteLine("ProgramLogin " + name);
            if (name == "")
            {
                pDataOUT = new object[0];
                pStError = "Login refused: no user given";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user, ++logins };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Serve("Generic", pDataIN.Length + " items");
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Serve("BuscarFechaServidor", "");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Serve("ActualizarSalidas", pStCodProg);
            exited.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Serve("BuscarPathProgramaArreglo", pArrPrograma.Length + " programs '" + pStParams + "'");
            pDataOUT = pArrPrograma.Select(program => (object)(program + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Serve("GenerarRMT", pDataIN.Length + " items");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Serve("AsignaEmpresa", Convert.ToString(pDataIN[0]));
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string statement = Convert.ToString(pDataIN[0]);
            Serve("EjecutarSQL", "'" + statement + "'");
            if (statement == "")
            {
                pDataOUT = new object[0];
                pStError = "No statement given";
                return 1;
            }
            pDataOUT = new object[] { statement, ++statements };
            pStError = "";
            return 0;
        }
    }

    /// <summary>Hosts AppServerService at net.tcp://localhost:{port}/.</summary>
    public class AppServerHost
    {
        readonly int port;
        ServiceHost host;

        public AppServerHost(int port)
        {
            this.port = port;
        }

        public void Open()
        {
            host = new ServiceHost(typeof(AppServerService));
            KactusDiscovery.OperationKnownTypes.Apply(host.AddServiceEndpoint(typeof(IAppServerService),
                new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/").Contract);
            host.Open();
        }

        public void Close()
        {
            host.Close();
        }

        static void Main(string[] args)
        {
            AppServerHost server = new AppServerHost(int.Parse(args[0]));
            server.Open();
            Console.WriteLine("Application server stand-in listening on net.tcp://localhost:" + args[0] + "/ (Enter stops it)");
            Console.ReadLine();
            server.Close();
        }
    }
}
