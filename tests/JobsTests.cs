using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KSlMetapBD;
using KSlMetapServer;
using Xunit;

namespace KSlMetapBD.Tests
{
    /// <summary>
    /// Each test gets its own stand-in server on a free loopback port and a KSlMetap bound to it.
    /// The stand-in's database is shared, so each test uses its own tables.
    /// </summary>
    public class JobsTests : IDisposable
    {
        /// <summary>
        /// Kept so that a test which closes the host can start a new one on the port the client was
        /// given.
        /// </summary>
        private readonly int port;
        /// <summary>
        /// Not readonly because tests swap in a restarted host; Dispose ends whichever host is
        /// current.
        /// </summary>
        private ServiceHost host;
        private readonly KSlMetap client = new KSlMetap();

        public JobsTests()
        {
            // Port 0 lets the system choose a free port. The listener is stopped again so the host
            // can bind that number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = Program.Start(port);
            client.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            client.Dispose();
            // Abort ends the host at once, including when a test has already closed it.
            host.Abort();
        }

        private int SignIn(string user, string password, out object dataOut, out string error)
        {
            return client.ProgramLogin(new object[] { user, password }, out dataOut, out error);
        }

        private void SignIn()
        {
            object dataOut;
            string error;
            // Signs in as ana, the user that the reconnect tests expect to see replayed as
            // "ProgramLogin ana".
            Assert.Equal(0, SignIn("ana", "clave", out dataOut, out error));
        }

        private object[] Sql(string sql, params object[] values)
        {
            object dataOut;
            string error;
            Assert.Equal(0, client.EjecutarSQL(new object[] { sql }.Concat(values).ToArray(), out dataOut, out error));
            return (object[])dataOut;
        }

        private static DataTable Table(object packet)
        {
            var table = new DataTable();
            table.ReadXml(new StringReader((string)packet));
            return table;
        }

        private static string Printed(Action call)
        {
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                call();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return writer.ToString();
        }

        [Fact]
        public void SignInAcceptsUserAndRefusesEmptyPassword()
        {
            object dataOut;
            string error;

            Assert.Equal(0, SignIn("ana", "clave", out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);

            Assert.Equal(1, SignIn("ana", "", out dataOut, out error));
            Assert.Equal("Usuario y clave son obligatorios", error);

            // With the host closed, the test expects a refusal code and a non-empty error rather
            // than an exception.
            host.Close();
            Assert.Equal(1, SignIn("ana", "clave", out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ServerDate()
        {
            SignIn();
            Assert.True(Math.Abs((client.BuscarFechaServidor() - DateTime.Now).TotalMinutes) < 1);
        }

        [Fact]
        public void EjecutarSqlRunsStatementsAndReportsSqlErrors()
        {
            SignIn();
            Sql("CREATE TABLE notas (id INTEGER, texto TEXT)");
            Sql("INSERT INTO notas VALUES (1, @p1), (2, @p2)", "uno", "dos");
            // SQLite INTEGER values come back as long, hence 1L and 2L.
            Assert.Equal(new object[] { 1L, "uno", 2L, "dos" }, Sql("SELECT id, texto FROM notas ORDER BY id"));

            object dataOut;
            string error;
            // A malformed statement gives 1, with SQLite's message in error.
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELEC nada" }, out dataOut, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void ProviderData()
        {
            SignIn();
            Sql("CREATE TABLE clientes (id INTEGER, nombre TEXT)");
            var delta = new DataTable("clientes");
            delta.Columns.Add("id", typeof(long));
            delta.Columns.Add("nombre", typeof(string));
            delta.Rows.Add(1L, "Ana");
            delta.Rows.Add(2L, "Juan");
            var packet = new StringWriter();
            delta.WriteXml(packet, XmlWriteMode.WriteSchema);

            object owner = null;
            int errors;
            Assert.Same(DBNull.Value, client.AS_ApplyUpdates("clientes", packet.ToString(), -1, out errors, ref owner));
            Assert.Equal(0, errors);

            // A single value that is not an array is bound as @p1 on its own.
            object values = "Luis";
            client.AS_Execute("clientes", "INSERT INTO clientes VALUES (3, @p1)", ref values, ref owner);

            object Params = DBNull.Value;
            int recs;
            // Params goes in as DBNull.Value and CommandText as null. The test still expects all
            // three rows, the answer an empty command text gets, and expects Params back as an
            // empty string.
            var rows = Table(client.AS_GetRecords("clientes", -1, out recs, 0, null, ref Params, ref owner));
            Assert.Equal(3, recs);
            Assert.Equal("", Params);
            Assert.Equal(new object[] { "Ana", "Juan", "Luis" }, rows.Rows.Cast<DataRow>().Select(r => r["nombre"]));

            Assert.Contains("clientes", Table(client.AS_GetProviderNames()).Rows.Cast<DataRow>().Select(r => r["name"]));
            Assert.Equal(new object[] { "id", "nombre" },
                         Table(client.AS_GetParams("clientes", ref owner)).Rows.Cast<DataRow>().Select(r => r["name"]));
            Assert.Equal("primero", client.AS_DataRequest("clientes", new object[] { "primero", "segundo" }));
            Assert.Equal("fila", client.AS_RowRequest("clientes", "fila", 0, ref owner));

            // The server's SQL fault is expected to reach the caller as a COMException that keeps
            // SQLite's message.
            var ex = Assert.Throws<COMException>(() => client.AS_Execute("clientes", "DELET clientes", ref values, ref owner));
            Assert.Contains("syntax error", ex.Message);
        }

        [Fact]
        public void OtherMembers()
        {
            SignIn();
            object dataOut;
            Assert.Equal(2, client.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "a", "b" }, dataOut);
            // Given DBNull.Value, the test expects one empty-string element back, so the count is
            // 1.
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);

            Assert.Contains("ActualizarSalidas PRG01", Printed(() => client.ActualizarSalidas("PRG01")));
            Assert.Contains("AsignaEmpresa 01" + Environment.NewLine,
                            Printed(() => client.AsignaEmpresa(new object[] { "01", "Empresa uno" })));

            client.BuscarPathProgramaArreglo(new object[] { "NOM01", "NOM02" }, "", "U", "ana", out dataOut);
            Assert.Equal(new[] { "NOM01.exe", "NOM02.exe" }, ((object[])dataOut).Select(p => Path.GetFileName((string)p)));

            Assert.Equal(3, client.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void LostConnectionIsRebuiltAndSignedInAgain()
        {
            SignIn();
            Sql("CREATE TABLE reconexion (id INTEGER)");
            Sql("INSERT INTO reconexion VALUES (@p1)", 7);

            // Grabs the client's private com channel by reflection, so the test can check below
            // that the channel is closed once it has been replaced.
            var replaced = (IClientChannel)typeof(KSlMetap).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            host.Close();
            host = Program.Start(port);
            object Params = "";
            object owner = null;
            var recs = 0;
            // The restart dropped the session. The next call is expected to build a new channel,
            // sign in again with the stored user, and still return the one row.
            var printed = Printed(() => client.AS_GetRecords("reconexion", -1, out recs, 0, "", ref Params, ref owner));
            Assert.Equal(1, recs);
            Assert.Contains("ProgramLogin ana", printed);
            Assert.Equal(CommunicationState.Closed, replaced.State);

            host.Close();
            host = Program.Start(port);
            object[] cells = null;
            // EjecutarSQL is expected to reconnect the same way after a second restart.
            Assert.Contains("ProgramLogin ana", Printed(() => cells = Sql("SELECT id FROM reconexion")));
            Assert.Equal(new object[] { 7L }, cells);
        }

        [Fact]
        public void LostServerWithoutRetryAndDispose()
        {
            SignIn();
            host.Close();
            // Here no reconnect is expected: the lost server surfaces as a COMException.
            var ex = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            Assert.Contains("ingrese nuevamente", ex.Message);

            host = Program.Start(port);
            // The client is pointed at the new host again before signing in.
            client.Set_Appserver("localhost", port.ToString());
            SignIn();
            client.Dispose();
            // After Dispose, a call is expected to report ObjectDisposedException inside a
            // COMException.
            ex = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            Assert.Contains("ObjectDisposedException", ex.Message);
        }
    }
}
