using System;
using System.Runtime.InteropServices;

using Xunit;

namespace KNmCaccfBD.Tests
{
    /// <summary>
    /// Each test is a COM client: Set_Appserver, ProgramLogin, then the call, against the stand-in.
    /// </summary>
    public class KNmCaccfTests : IClassFixture<AppServerFixture>
    {
        /// <summary>
        /// Expected at the end of the COMException message when a lost session is met by a call
        /// that does not log in again.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private readonly string port;

        public KNmCaccfTests(AppServerFixture fixture)
        {
            port = fixture.Port;
        }

        /// <summary>
        /// Fails the calling test if the login of ana does not give 0; the caller owns and disposes
        /// the returned object.
        /// </summary>
        private static KNmCaccf Login(string port)
        {
            KNmCaccf server = new KNmCaccf();
            server.Set_Appserver("127.0.0.1", port);
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out object data, out string error));
            return server;
        }

        [Fact]
        public void ProgramLogin_AnswersTheUser()
        {
            using KNmCaccf server = new KNmCaccf();
            server.Set_Appserver("127.0.0.1", port);
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out object data, out string error));
            Assert.Equal(new object[] { "ana" }, data);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProgramLogin_RefusedOrUnreachable()
        {
            using KNmCaccf server = new KNmCaccf();
            // Nothing listens on this port, yet ProgramLogin still returns 0, with 0 as its data
            // and a non-empty error text instead of a COMException.
            server.Set_Appserver("127.0.0.1", AppServerFixture.FreePort());
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out object data, out string error));
            Assert.Equal(0, data);
            Assert.NotEmpty(error);

            server.Set_Appserver("127.0.0.1", port);
            Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "" }, out data, out error));
            Assert.Equal("Usuario o clave vacíos", error);
        }

        [Fact]
        public void AS_GetRecords_ReturnsTheRecordsAskedFor()
        {
            using KNmCaccf server = Login(port);
            object parameters = new object[] { "x" };
            object owner = null;
            object records = server.AS_GetRecords("dsp", 2, out int recsOut, 0, "sel", ref parameters, ref owner);
            Assert.Equal(new object[] { "dsp:sel:1", "dsp:sel:2" }, records);
            Assert.Equal(2, recsOut);
            Assert.Equal(new object[] { "x" }, owner);
        }

        [Fact]
        public void AS_GetProviderNames_ListsTheProvidersUsed()
        {
            using KNmCaccf server = Login(port);
            object parameters = new object[] { "x" };
            object owner = null;
            // With Count 0 no record comes back, but the provider is still recorded; AS_Execute
            // records dspB too, and the test expects the names joined in the order they were first
            // used.
            server.AS_GetRecords("dspA", 0, out int recsOut, 0, "", ref parameters, ref owner);
            server.AS_Execute("dspB", "update", ref parameters, ref owner);
            Assert.Equal("dspA,dspB", server.AS_GetProviderNames());
        }

        [Fact]
        public void AS_ApplyUpdates_CountsTheRejectedRows()
        {
            using KNmCaccf server = Login(port);
            object owner = null;
            // Only the null row at index 1 is rejected, so the answer is { 1 }, ErrorCount is 1
            // and OwnerData holds the 3 - 1 = 2 accepted rows.
            object rejected = server.AS_ApplyUpdates("dsp", new object[] { "fila", null, "fila" }, -1, out int errors, ref owner);
            Assert.Equal(new object[] { 1 }, rejected);
            Assert.Equal(1, errors);
            Assert.Equal(2, owner);
        }

        [Fact]
        public void AS_DataRequest_ReachesTheProvider()
        {
            using KNmCaccf server = Login(port);
            // The nested array comes back as an array inside the answer, not flattened.
            Assert.Equal(new object[] { "dsp", new object[] { "d" } }, server.AS_DataRequest("dsp", new object[] { "d" }));
        }

        [Fact]
        public void AS_GetParams_ReturnsTheProvidersLastParams()
        {
            using KNmCaccf server = Login(port);
            object parameters = new object[] { "x", 3 };
            object owner = null;
            // AS_GetRecords stores Params under the provider's name, and AS_GetParams reads them
            // back for the same session.
            server.AS_GetRecords("dsp", 0, out int recsOut, 0, "", ref parameters, ref owner);
            Assert.Equal(new object[] { "x", 3 }, server.AS_GetParams("dsp", ref owner));
        }

        [Fact]
        public void AS_RowRequest_ReachesTheProvider()
        {
            using KNmCaccf server = Login(port);
            object owner = null;
            Assert.Equal(new object[] { "dsp", "fila", 3 }, server.AS_RowRequest("dsp", "fila", 3, ref owner));
        }

        [Fact]
        public void AS_Execute_RunsTheCommand()
        {
            using KNmCaccf server = Login(port);
            object parameters = null;
            object owner = null;
            // The answer joins the logged-in user and the command text, so the session keeps the
            // login between calls.
            server.AS_Execute("dsp", "update", ref parameters, ref owner);
            Assert.Equal("ana: update", owner);
        }

        [Fact]
        public void Generic_EchoesItsData()
        {
            using KNmCaccf server = Login(port);
            Assert.Equal(2, server.Generic(new object[] { "a", 5 }, out object output));
            Assert.Equal(new object[] { "a", 5 }, output);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServerClock()
        {
            using KNmCaccf server = Login(port);
            // The server runs on this machine, so its clock agrees with the test's within the
            // minute allowed either way.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_Succeeds()
        {
            using KNmCaccf server = Login(port);
            // Nothing comes back; the test passes as long as no COMException is thrown.
            server.ActualizarSalidas("nomina");
        }

        [Fact]
        public void BuscarPathProgramaArreglo_BuildsThePaths()
        {
            using KNmCaccf server = Login(port);
            server.BuscarPathProgramaArreglo(new object[] { "nomina" }, "-p", "A", "ana", out object output);
            // Each path is built as type/user/program followed by a space and the parameters.
            Assert.Equal(new object[] { "A/ana/nomina -p" }, output);
        }

        [Fact]
        public void GenerarRMT_CountsItsData()
        {
            using KNmCaccf server = Login(port);
            Assert.Equal(3, server.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void AsignaEmpresa_SetsTheCompanyThatEjecutarSQLRunsOn()
        {
            using KNmCaccf server = Login(port);
            // The company is kept per session, and EjecutarSQL puts it ahead of the SQL text and
            // its arguments.
            server.AsignaEmpresa(new object[] { "E1" });
            Assert.Equal(0, server.EjecutarSQL(new object[] { "select ?", 7 }, out object output, out string error));
            Assert.Equal(new object[] { "E1", "select ?", 7 }, output);
            Assert.Equal("", error);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            // Disposing an object that never connected must not throw.
            new KNmCaccf().Dispose();
            KNmCaccf server = Login(port);
            server.Dispose();
            // After Dispose the call fails as a COMException whose message names the
            // ObjectDisposedException.
            COMException e = Assert.Throws<COMException>(() => server.Generic(new object[] { "a" }, out object output));
            Assert.Contains("ObjectDisposedException", e.Message);
        }

        [Fact]
        public void ServerFault_BecomesCOMExceptionWithItsMessage()
        {
            using KNmCaccf server = Login(port);
            // The server's fault text arrives unchanged as the COMException's message.
            COMException e = Assert.Throws<COMException>(() => server.ActualizarSalidas(""));
            Assert.Equal("Falta el código del programa", e.Message);
        }

        [Fact]
        public void DroppedSession_RetryingCallsLogInAgain_OthersThrow()
        {
            // Restarting a server on the same port drops the session, since the new process has no
            // login for it.
            string own = AppServerFixture.FreePort();
            System.Diagnostics.Process process = AppServerFixture.Start(own);
            KNmCaccf server = Login(own);
            object parameters = null;
            object owner = null;

            AppServerFixture.Stop(process);
            process = AppServerFixture.Start(own);
            // AS_GetRecords survives the drop by logging in again; a null CommandText gives
            // dsp::1.
            Assert.Equal(new object[] { "dsp::1" }, server.AS_GetRecords("dsp", 1, out int recsOut, 0, null, ref parameters, ref owner));

            AppServerFixture.Stop(process);
            process = AppServerFixture.Start(own);
            // EjecutarSQL also logs in again after the second restart.
            Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out object output, out string error));

            AppServerFixture.Stop(process);
            process = AppServerFixture.Start(own);
            // Generic does not log in again, so the dropped session surfaces as the inactivity
            // message.
            COMException e = Assert.Throws<COMException>(() => server.Generic(new object[] { "a" }, out output));
            Assert.EndsWith(Inactividad, e.Message);
            // A second send on the dropped session faults the channel, which Dispose then aborts.
            Assert.Throws<COMException>(() => server.Generic(new object[] { "a" }, out output));
            // Disposed explicitly, before the server is stopped.
            server.Dispose();
            AppServerFixture.Stop(process);
        }

        [Fact]
        public void ArgumentConversions()
        {
            using KNmCaccf server = Login(port);
            // DBNull as Params is sent as { "" }, and the ref variable itself comes back as an
            // empty string.
            object parameters = DBNull.Value;
            object owner = null;
            server.AS_GetRecords("dsp", 0, out int recsOut, 0, "", ref parameters, ref owner);
            Assert.Equal(new object[] { "" }, owner);
            Assert.Equal("", parameters);
            // A single value such as 5 is sent wrapped as { 5 }.
            parameters = 5;
            server.AS_GetRecords("dsp", 0, out recsOut, 0, "", ref parameters, ref owner);
            Assert.Equal(new object[] { 5 }, owner);

            // When no row is rejected, the server's null answer comes back as DBNull.Value.
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("dsp", new object[] { "fila" }, -1, out int errors, ref owner));
            // DBNull as Data is sent as { "" }, and so is DBNull as Generic's input below.
            Assert.Equal(new object[] { "dsp", new object[] { "" } }, server.AS_DataRequest("dsp", DBNull.Value));
            server.Generic(DBNull.Value, out object output);
            Assert.Equal(new object[] { "" }, output);
            // Unlike Params, a plain value for Data is not wrapped: it throws InvalidCastException
            // rather than COMException.
            Assert.Throws<InvalidCastException>(() => server.AS_DataRequest("dsp", 5));
        }
    }
}
