/*
 * These tests call KNmRcefa through IAppServerGateway and Midas.IAppServer against an
 * AppServerHost. The constructor opens that host on a free loopback port for each test, and
 * Dispose closes both. Most tests log in first through Login, which points the gateway at that
 * port. DropSessions cuts every session by closing the host and opening it again. ServerOutput
 * captures what the in-process host writes to the console, which is how tests observe calls that
 * return nothing. The session tests check which calls KNmRcefa retries after a lost session and
 * which ones fail with the idle-timeout text.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using AppServer;
using KNmRcefaBD;
using Xunit;

namespace KNmRcefaBD.Tests
{
    /// <summary>
    /// Calls KNmRcefa as a COM client does, through IAppServerGateway and Midas.IAppServer, against
    /// the application server's stand-in opened in-process on a free loopback port.
    /// </summary>
    public class KNmRcefaTests : IDisposable
    {
        /// <summary>
        /// The tests check that messages end with this text when a call fails after a dropped
        /// session or a late reply.
        /// </summary>
        const string IdleTimeout = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        readonly int port;
        readonly AppServerHost host;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own KNmRcefa. Gateway
        /// and Provider both return this same object.
        /// </summary>
        readonly KNmRcefa server = new KNmRcefa();
        IAppServerGateway Gateway { get { return server; } }
        Midas.IAppServer Provider { get { return server; } }

        public KNmRcefaTests()
        {
            // Binding to port 0 lets the system choose a free port. The listener is stopped so
            // that the host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = new AppServerHost(port);
            host.Open();
        }

        public void Dispose()
        {
            server.Dispose();
            host.Close();
        }

        /// <summary>
        /// Set_Appserver must come before ProgramLogin so that the login goes to this test's host.
        /// The host reads only the first item, the user name.
        /// </summary>
        int Login(string user, out object data, out string error)
        {
            Gateway.Set_Appserver("localhost", port.ToString());
            return Gateway.ProgramLogin(new object[] { user, "secret" }, out data, out error);
        }

        void Login()
        {
            object data;
            string error;
            // A result of 0 is the host's success code. An empty user name would give 1.
            Assert.Equal(0, Login("ana", out data, out error));
        }

        /// <summary>Ends every session: the stand-in's host is closed and opened again on the same port.</summary>
        void DropSessions()
        {
            // Each session has its own AppServerService instance, so a new session has no user
            // until someone logs in again. The static providers dictionary keeps its rows across
            // the restart.
            host.Close();
            host.Open();
        }

        /// <summary>
        /// The host writes through Console in this same process, so swapping Console.Out collects
        /// its lines. The finally block restores the console even when the call throws. A caller
        /// may pass its own writer, such as SlowApplyOutput.
        /// </summary>
        static string ServerOutput(Action call, StringWriter output = null)
        {
            output = output ?? new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try { call(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        /// <summary>Holds up every AS_ApplyUpdates on the server, before it applies, by writing its line slowly.</summary>
        class SlowApplyOutput : StringWriter
        {
            /// <summary>
            /// Serve writes the "AS_ApplyUpdates ..." line before the rows are added. The 1000 ms
            /// sleep therefore delays the update well past a 200 ms operation timeout.
            /// </summary>
            public override void WriteLine(string value)
            {
                if (value.StartsWith("AS_ApplyUpdates")) Thread.Sleep(1000);
                base.WriteLine(value);
            }
        }

        static string ApplyRows(Midas.IAppServer provider, params object[] rows)
        {
            // The providers dictionary is shared by every session and every test, so a fresh Guid
            // keeps this test's rows apart from the rows of other tests.
            string name = "provider-" + Guid.NewGuid();
            int errors;
            object owner = null;
            // The host returns null, and the test expects the client to hand back DBNull.Value.
            Assert.Equal(DBNull.Value, provider.AS_ApplyUpdates(name, rows, 0, out errors, ref owner));
            Assert.Equal(0, errors);
            return name;
        }

        [Fact]
        public void SetAppserverAndLoginReturnTheServersAnswer()
        {
            object data;
            string error;
            Assert.Equal(0, Login("ana", out data, out error));
            // The logins counter belongs to the session's service instance, so the first login of
            // a new session gives 1.
            Assert.Equal(new object[] { "ana", 1 }, (object[])data);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProviderDataIsWrittenAndReadBack()
        {
            Login();
            string name = ApplyRows(Provider, "a", "b", "a");
            int records;
            object parameters = 5, owner = null;
            // Count 2 takes the first two of "a", "b", "a". The 5 passed in parameters comes back
            // as "", while AS_GetParams shows the host stored it as the array { 5 }.
            Assert.Equal(new object[] { "a", "b" }, (object[])Provider.AS_GetRecords(name, 2, out records, 0, "", ref parameters, ref owner));
            Assert.Equal(2, records);
            Assert.Equal("", parameters);
            Assert.Equal(new object[] { 5 }, (object[])Provider.AS_GetParams(name, ref owner));
            Assert.Contains(name, ((string)Provider.AS_GetProviderNames()).Split(','));
            // AS_RowRequest returns every stored row equal to "a", so both copies come back.
            Assert.Equal(new object[] { "a", "a" }, (object[])Provider.AS_RowRequest(name, "a", 0, ref owner));
            // AS_DataRequest appends the provider's row count, here 3, to the array that was sent.
            Assert.Equal(new object[] { "x", 3 }, (object[])Provider.AS_DataRequest(name, new object[] { "x" }));
        }

        [Fact]
        public void ExecuteHandsBackParamsAndOwnerData()
        {
            Login();
            string name = ApplyRows(Provider, "a", "b");
            object parameters = null, owner = null;
            Provider.AS_Execute(name, "delete", ref parameters, ref owner);
            // The host sets Params to the row count, 2, and OwnerData to the command text. Both
            // ref values must reach the caller.
            Assert.Equal(2, parameters);
            Assert.Equal("delete", owner);
        }

        [Fact]
        public void GenericReturnsTheServersResultAndData()
        {
            Login();
            object data;
            Assert.Equal(2, Gateway.Generic(new object[] { 1, "b" }, out data));
            // The host reverses { 1, "b" } and returns its length, 2.
            Assert.Equal(new object[] { "b", 1 }, (object[])data);
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServersClock()
        {
            Login();
            Assert.InRange(Gateway.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasAndAsignaEmpresaReachTheServer()
        {
            Login();
            // These calls return nothing, so the host's console line is the only evidence that
            // they arrived.
            Assert.Contains("ActualizarSalidas NM001", ServerOutput(() => Gateway.ActualizarSalidas("NM001")));
            Assert.Contains("AsignaEmpresa EMP01", ServerOutput(() => Gateway.AsignaEmpresa(new object[] { "EMP01" })));
        }

        [Fact]
        public void BuscarPathProgramaArregloReturnsTheCommandLines()
        {
            Login();
            object data;
            Gateway.BuscarPathProgramaArreglo(new object[] { "nm001", "nm002" }, "-u ana", "A", "ana", out data);
            // The host appends the parameter string to each program name.
            Assert.Equal(new object[] { "nm001 -u ana", "nm002 -u ana" }, (object[])data);
        }

        [Fact]
        public void GenerarRMTReturnsTheServersResult()
        {
            Login();
            Assert.Equal(3, Gateway.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AnUpdateWhoseReplyIsLateIsNotAppliedTwice()
        {
            Login();
            ((IContextChannel)typeof(KNmRcefa).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).OperationTimeout = TimeSpan.FromMilliseconds(200);
            string name = "provider-" + Guid.NewGuid();
            int errors, records;
            object parameters = null, owner = null;
            ServerOutput(() =>
            {
                // The client stops waiting after 200 ms and reports the IdleTimeout text. The 2000
                // ms sleep keeps the slow writer in place until the delayed update has added its
                // row.
                Assert.EndsWith(IdleTimeout, Assert.Throws<COMException>(() => Provider.AS_ApplyUpdates(name, new object[] { "a" }, 0, out errors, ref owner)).Message);
                Thread.Sleep(2000);
            }, new SlowApplyOutput());
            // A single "a" shows that the late update was applied once and was not sent again.
            // Count 0 asks for all rows.
            Assert.Equal(new object[] { "a" }, (object[])Provider.AS_GetRecords(name, 0, out records, 0, "", ref parameters, ref owner));
        }

        [Fact]
        public void EjecutarSQLReturnsTheServersResultDataAndText()
        {
            Login();
            object data;
            string error;
            Assert.Equal(0, Gateway.EjecutarSQL(new object[] { "select 1" }, out data, out error));
            Assert.Equal(new object[] { "select 1", 1 }, (object[])data);
            Assert.Equal("", error);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Login();
            server.Dispose();
            COMException ex = Assert.Throws<COMException>(() => Gateway.BuscarFechaServidor());
            Assert.StartsWith(typeof(ObjectDisposedException).FullName, ex.Message);
        }

        [Fact]
        public void RefusedLoginReturnsTheServersText()
        {
            object data;
            string error;
            // For an empty user the host returns 1, an empty array and the refusal text, and the
            // client hands back all three.
            Assert.Equal(1, Login("", out data, out error));
            Assert.Empty((object[])data);
            Assert.Equal("Login refused: no user given", error);
        }

        [Fact]
        public void ServerFaultsReachTheClientWithTheServersText()
        {
            object data;
            Gateway.Set_Appserver("localhost", port.ToString());
            // Without a login, Serve raises a fault. The COMException message must equal the fault
            // text exactly, with nothing added to it.
            Assert.Equal("Generic: the session has not logged in",
                Assert.Throws<COMException>(() => Gateway.Generic(new object[] { 1 }, out data)).Message);
            Login();
            object owner = null;
            Assert.Equal("Unknown provider: nothing",
                Assert.Throws<COMException>(() => Provider.AS_GetParams("nothing", ref owner)).Message);
        }

        [Fact]
        public void ArgumentsAreSentInTheFormsTheServiceExpects()
        {
            Login();
            string name = ApplyRows(Provider, "a");
            int records;
            object parameters = DBNull.Value, owner = null;
            // A null CommandText reaches the host as '' and DBNull.Value as "". The stored
            // parameters are therefore { "" }. AS_DataRequest appends the count 1 to { "" }.
            // Generic reverses the one-item array { "" } and returns its length, 1.
            Assert.Contains("command ''", ServerOutput(() => Provider.AS_GetRecords(name, 0, out records, 0, null, ref parameters, ref owner)));
            Assert.Equal("", parameters);
            Assert.Equal(new object[] { "" }, (object[])Provider.AS_GetParams(name, ref owner));
            Assert.Equal(new object[] { "", 1 }, (object[])Provider.AS_DataRequest(name, DBNull.Value));
            object data;
            Assert.Equal(1, Gateway.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, (object[])data);
        }

        [Fact]
        public void RetriedCallsReconnectAndLogInAgainAfterADroppedSession()
        {
            Login();
            string name = ApplyRows(Provider, "a", "b");
            DropSessions();
            int records;
            object parameters = null, owner = null;
            // AS_GetRecords reconnects, logs in again and repeats the call. It then reads rows
            // that the static dictionary kept through the restart.
            Assert.Equal(new object[] { "a", "b" }, (object[])Provider.AS_GetRecords(name, 0, out records, 0, "", ref parameters, ref owner));
        }

        [Fact]
        public void CallsThatAreNotRetriedReportTheDroppedSession()
        {
            Login();
            DropSessions();
            // BuscarFechaServidor is not repeated after the lost session. The caller gets the
            // IdleTimeout text instead.
            Assert.EndsWith(IdleTimeout, Assert.Throws<COMException>(() => Gateway.BuscarFechaServidor()).Message);
            Login();
            DropSessions();
            object data;
            string error;
            // A ProgramLogin that meets a dropped session does not throw. It returns 0 with data 0
            // and the default TimeoutException message as the error text.
            Assert.Equal(0, Gateway.ProgramLogin(new object[] { "ana", "secret" }, out data, out error));
            Assert.Equal(0, data);
            Assert.Equal(new TimeoutException().Message, error);
            // EjecutarSQL does not send its statement again, but rebuilds the session for the next call.
            Login();
            DropSessions();
            Assert.EndsWith(IdleTimeout, Assert.Throws<COMException>(() => Gateway.EjecutarSQL(new object[] { "select 1" }, out data, out error)).Message);
            Assert.Equal(0, Gateway.EjecutarSQL(new object[] { "select 1" }, out data, out error));
            // The counter reads 1 because the statement that failed never reached the new
            // session's service instance.
            Assert.Equal(new object[] { "select 1", 1 }, (object[])data);
        }

        [Fact]
        public void ReconnectAfterARefusedLoginThrowsTheServersText()
        {
            object data;
            string error;
            Login("", out data, out error);
            DropSessions();
            object parameters = null, owner = null;
            int records;
            // No user was accepted before the drop, so the login made on reconnect is refused
            // again. Its refusal text becomes the COMException message.
            Assert.Equal("Login refused: no user given",
                Assert.Throws<COMException>(() => Provider.AS_GetRecords("any", 0, out records, 0, "", ref parameters, ref owner)).Message);
        }
    }
}
