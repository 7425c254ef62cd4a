using System;
using System.Runtime.InteropServices;
using Xunit;

namespace AppServerBridge.Tests
{
    /// <summary>
    /// xUnit builds one StandIn for every class in this collection, disposes it after the last one,
    /// and runs the collection's classes one after another.
    /// </summary>
    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandIn> { }

    [Collection("StandIn")]
    public class AppServerClientTests : IDisposable
    {
        private readonly StandIn server;
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own client, which
        /// Dispose releases.
        /// </summary>
        private readonly AppServerClient client = new AppServerClient();

        public AppServerClientTests(StandIn server) => this.server = server;

        public void Dispose() => client.Dispose();

        // Mono's server breaks the close of a session that sent nothing, so each test uses its channel.
        private Midas.IAppServer LogIn()
        {
            client.Set_Appserver(server.Address, server.Address);
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out _, out _));
            return client;
        }

        // ---- one test a job ----

        [Fact]
        public void ConnectsThroughTheAlternateAddressAndLogsIn()
        {
            using var other = new AppServerClient();
            // The test expects nothing to listen on port 1, so the login can only succeed through
            // the alternate address.
            other.Set_Appserver("net.tcp://localhost:1/AppServer", server.Address);
            Assert.Equal(0, other.ProgramLogin(new object[] { "ana", "secreto" }, out var dataOut, out var error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal("", error);
            // Set_Appserver again lets go of the channel it replaces.
            var replaced = (System.ServiceModel.ICommunicationObject)typeof(AppServerClient).GetField("com", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(other);
            other.Set_Appserver(server.Address, server.Address);
            Assert.Equal(System.ServiceModel.CommunicationState.Closed, replaced.State);
            Assert.Equal(0, other.ProgramLogin(new object[] { "ana", "secreto" }, out _, out _));
            // With neither address reachable, the CommunicationException leaves Set_Appserver
            // itself and is not turned into a COMException. ThrowsAny also accepts derived types.
            Assert.ThrowsAny<System.ServiceModel.CommunicationException>(() => other.Set_Appserver("net.tcp://localhost:1/AppServer", "net.tcp://localhost:2/AppServer"));
        }

        [Fact]
        public void GetRecords()
        {
            object parameters = new object[] { 1, "a" }, ownerData = null;
            var result = LogIn().AS_GetRecords("Clientes", -1, out var recsOut, 0, "select", ref parameters, ref ownerData);
            Assert.Equal(new object[] { 1, "a" }, (object[])result);
            Assert.Equal(2, recsOut);
            Assert.Equal("select", ownerData);
        }

        [Fact]
        public void ApplyUpdatesReturnsDBNullForNoErrors()
        {
            object ownerData = null;
            var result = LogIn().AS_ApplyUpdates("Clientes", "delta", 0, out var errorCount, ref ownerData);
            Assert.Same(DBNull.Value, result);
            Assert.Equal(0, errorCount);
            Assert.Equal("delta", ownerData);
        }

        [Fact]
        public void DataRequest() =>
            Assert.Equal(new object[] { "x", 2 }, (object[])LogIn().AS_DataRequest("Clientes", new object[] { "x", 2 }));

        [Fact]
        public void GetProviderNames()
        {
            var appServer = LogIn();
            object ownerData = null;
            appServer.AS_GetParams("Clientes", ref ownerData);
            appServer.AS_DataRequest("Pedidos", new object[] { 1 });
            Assert.Equal("Clientes,Pedidos", appServer.AS_GetProviderNames());
        }

        [Fact]
        public void GetParams()
        {
            object ownerData = null;
            Assert.Equal("Clientes", LogIn().AS_GetParams("Clientes", ref ownerData));
        }

        [Fact]
        public void RowRequest()
        {
            object ownerData = null;
            Assert.Equal("row", LogIn().AS_RowRequest("Clientes", "row", 3, ref ownerData));
            Assert.Equal(3, ownerData);
        }

        [Fact]
        public void Execute()
        {
            object parameters = null, ownerData = null;
            LogIn().AS_Execute("Clientes", "delete", ref parameters, ref ownerData);
            Assert.Equal("delete", parameters);
        }

        [Fact]
        public void Generic()
        {
            LogIn();
            Assert.Equal(2, client.Generic(new object[] { "a", "b" }, out var dataOut));
            Assert.Equal(new object[] { "a", "b" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            LogIn();
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas()
        {
            LogIn();
            client.ActualizarSalidas("PRG-42");
            server.WaitFor("ActualizarSalidas PRG-42");
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            LogIn();
            client.BuscarPathProgramaArreglo(new object[] { "p1", "p2" }, "params", "tipo", "codigo", out var dataOut);
            Assert.Equal(new object[] { "params", "tipo", "codigo", "p1", "p2" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT()
        {
            LogIn();
            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa()
        {
            LogIn();
            client.AsignaEmpresa(new object[] { "EMP-7" });
            server.WaitFor("AsignaEmpresa EMP-7");
        }

        [Fact]
        public void EjecutarSQL()
        {
            LogIn();
            Assert.Equal(0, client.EjecutarSQL(new object[] { "update" }, out var dataOut, out var error));
            Assert.Equal(new object[] { "update" }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            LogIn();
            client.Dispose();
            // After Dispose, a call fails as a COMException whose message names
            // ObjectDisposedException.
            var e = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            Assert.Contains("ObjectDisposedException", e.Message);
        }

        // ---- the rules the jobs rest on ----

        [Fact]
        public void GetRecordsShapesWhatItSends()
        {
            var appServer = LogIn();
            object scalar = 5, ownerData = null;
            // The scalar 5 is sent as {5}, giving recsOut 1. The ref Params is then expected to
            // read "", not 5.
            Assert.Equal(new object[] { 5 }, (object[])appServer.AS_GetRecords("Clientes", -1, out var recsOut, 0, "select", ref scalar, ref ownerData));
            Assert.Equal(1, recsOut);
            Assert.Equal("", scalar);
            object dbNull = DBNull.Value;
            // DBNull.Value as Params is expected to go out as {""}, and a null CommandText comes
            // back in OwnerData as "".
            Assert.Equal(new object[] { "" }, (object[])appServer.AS_GetRecords("Clientes", -1, out _, 0, null, ref dbNull, ref ownerData));
            Assert.Equal("", ownerData);
        }

        [Fact]
        public void DBNullIsSentAsOneEmptyString()
        {
            var appServer = LogIn();
            Assert.Equal(new object[] { "" }, (object[])appServer.AS_DataRequest("Clientes", DBNull.Value));
            // DBNull.Value becomes the one-element array {""}, so Generic reports a length of 1.
            Assert.Equal(1, client.Generic(DBNull.Value, out var dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
        }

        [Fact]
        public void ServerFaultReachesTheCallerAsCOMException()
        {
            client.Set_Appserver(server.Address, server.Address);
            var e = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            Assert.Equal("No login in this session", e.Message);
        }

        [Fact]
        public void RefusedLoginReturnsOneWithItsText()
        {
            client.Set_Appserver(server.Address, server.Address);
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out _, out var error));
            Assert.Contains("refused", error);
        }
    }

    /// <summary>Each test kills its own stand-in and starts it again on the same port.</summary>
    public class LostConnectionTests : IDisposable
    {
        private readonly StandIn server = new StandIn();
        private readonly AppServerClient client = new AppServerClient();

        public LostConnectionTests()
        {
            client.Set_Appserver(server.Address, server.Address);
            // The session must have a user before any restart; otherwise the calls would fault for
            // lack of a login.
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out _, out _));
        }

        public void Dispose()
        {
            client.Dispose();
            server.Dispose();
        }

        [Fact]
        public void RetriesOnceAfterReconnectingAndReplayingTheLogin()
        {
            server.Restart();
            object parameters = 5, ownerData = null;
            Assert.Equal(new object[] { 5 }, (object[])((Midas.IAppServer)client).AS_GetRecords("Clientes", -1, out _, 0, "select", ref parameters, ref ownerData));
            // A second restart checks that recovery also works after one recovery has already
            // taken place.
            server.Restart();
            Assert.Equal(0, client.EjecutarSQL(new object[] { "update" }, out var dataOut, out _));
            Assert.Equal(new object[] { "update" }, (object[])dataOut);
        }

        [Fact]
        public void CallThatDoesNotRetryReportsInactivityAndDisposeStillWorks()
        {
            server.Restart();
            // The first failed call finds the connection lost; the second finds the channel faulted.
            for (var call = 0; call < 2; call++)
                Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
            // Dispose must still succeed on a channel left faulted by the failed calls.
            client.Dispose();
        }
    }
}
