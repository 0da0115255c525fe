using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServerBridge;
using Xunit;

namespace AppServerBridge.Tests
{
    /// <summary>
    /// Each test drives ComAppServerBridge as a desktop client does, against the stand-in server
    /// started in this process. The tests share its database, so they stay in one class and run
    /// one at a time.
    /// </summary>
    public class ComAppServerBridgeTests : IDisposable
    {
        /// <summary>
        /// Static initializers run in textual order, so HostPort must stay above host, whose
        /// initializer starts the server on this port.
        /// </summary>
        private static readonly string HostPort = "127.0.0.1:" + FreePort();
        private const string Service = "AppService";
        private static ServiceHost host = AppService.Program.Start(HostPort, Service);
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own bridge, closed
        /// again by Dispose.
        /// </summary>
        private readonly ComAppServerBridge bridge = new ComAppServerBridge();
        /// <summary>
        /// Passed by ref as OwnerData to the AS_* calls; no test reads it back.
        /// </summary>
        private object owner = null;

        public ComAppServerBridgeTests()
        {
            bridge.Set_Appserver(HostPort, Service);
        }

        public void Dispose()
        {
            bridge.Dispose();
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick an unused port; the listener is stopped before returning so
            // the server can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void RestartHost()
        {
            // Abort drops the sessions and their per-session state, such as the logged-in user;
            // the new host keeps the address and the static database, so earlier rows survive.
            host.Abort();
            host = AppService.Program.Start(HostPort, Service);
        }

        private int Login(string user, string password, out object dataOut, out string error)
        {
            return bridge.ProgramLogin(new object[] { user, password }, out dataOut, out error);
        }

        private object[] Sql(params object[] statement)
        {
            object rows;
            string error;
            // Asserting a 0 code makes a failing statement fail the calling test instead of
            // yielding an empty array.
            Assert.Equal(0, bridge.EjecutarSQL(statement, out rows, out error));
            return (object[])rows;
        }

        /// <summary>Records a program exit and returns the user of its row.</summary>
        private object[] RecordExit(string program)
        {
            bridge.ActualizarSalidas(program);
            return (object[])Assert.Single(Sql("SELECT user_code FROM program_exits WHERE program = ?", program));
        }

        [Fact]
        public void ProgramLogin_ReturnsUserDataOrServerError()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("ADMIN", "admin123", out dataOut, out error));
            Assert.Equal(new object[] { "ADMIN", "Administrador" }, (object[])dataOut);

            Assert.Equal(1, Login("ADMIN", "wrong", out dataOut, out error));
            Assert.Equal("Invalid user or password", error);
        }

        [Fact]
        public void EjecutarSQL_ReturnsRowsOrErrorText()
        {
            object[] rows = Sql("SELECT id, name FROM employees WHERE company = ? ORDER BY id", "EMP01");
            // SQLite returns integer columns as Int64, hence 1L and 2L rather than int.
            Assert.Equal(new object[] { 1L, "Ana Gomez" }, (object[])rows[0]);
            Assert.Equal(new object[] { 2L, "Luis Rojas" }, (object[])rows[1]);
            Assert.Equal(2, rows.Length);

            object dataOut;
            string error;
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "SELEC nothing" }, out dataOut, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void Generic_SendsDataBackAndDBNullAsEmptyString()
        {
            object dataOut;
            Assert.Equal(2, bridge.Generic(new object[] { "a", 7 }, out dataOut));
            Assert.Equal(new object[] { "a", 7 }, (object[])dataOut);

            // DBNull.Value is sent as a one-element array holding an empty string, so the echoed
            // count is 1.
            Assert.Equal(1, bridge.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerTime()
        {
            // Server and test share one clock, so the window only has to allow for call latency.
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(5));
        }

        [Fact]
        public void ActualizarSalidas_RecordsExitWithLoggedInUser()
        {
            object dataOut;
            string error;
            Login("JPEREZ", "clave456", out dataOut, out error);
            Assert.Equal(new object[] { "JPEREZ" }, RecordExit("SALIDA-TEST"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsPathsInOrderAndRejectsNonArray()
        {
            object dataOut;
            // NONE has no row in programs, so its slot comes back null while the other paths keep
            // their input order.
            bridge.BuscarPathProgramaArreglo(new object[] { "PERSONAL", "NONE", "NOMINA" }, "", "", "", out dataOut);
            Assert.Equal(new object[] { @"C:\Programas\Personal.exe", null, @"C:\Programas\Nomina.exe" }, (object[])dataOut);

            // A single string where an array is expected fails a cast, which the bridge raises as
            // a COMException naming InvalidCastException.
            COMException ex = Assert.Throws<COMException>(() => bridge.BuscarPathProgramaArreglo("NOMINA", "", "", "", out dataOut));
            Assert.Contains("InvalidCastException", ex.Message);
        }

        [Fact]
        public void GenerarRMT_CarriesAssignedCompanyAndUser()
        {
            object dataOut;
            string error;
            Login("ADMIN", "admin123", out dataOut, out error);
            bridge.AsignaEmpresa(new object[] { "EMP-RMT" });
            // The count is per company and EMP-RMT appears only here, so the first request gives 1
            // and the second 2.
            Assert.Equal(1, bridge.GenerarRMT(new object[] { "a", "b" }));
            Assert.Equal(2, bridge.GenerarRMT(new object[] { "c" }));
            // ORDER BY data puts "a,b" before "c", so rows[0] is the first request, its data
            // joined by commas.
            object[] rows = Sql("SELECT company, user_code, data FROM rmt_requests WHERE company = ? ORDER BY data", "EMP-RMT");
            Assert.Equal(new object[] { "EMP-RMT", "ADMIN", "a,b" }, (object[])rows[0]);
        }

        [Fact]
        public void AS_GetProviderNames_ListsTables()
        {
            // Tables come back in name order joined by commas, so any table added to seed.sql
            // changes this string.
            Assert.Equal("employees,program_exits,programs,rmt_requests,users", bridge.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecords_LimitsRowsAndWrapsScalarParams()
        {
            int recsOut;
            object parameters = DBNull.Value;
            // With no command text the whole table is read and cut to Count rows; RecsOut reports
            // the rows returned, not the table size.
            object[] rows = (object[])bridge.AS_GetRecords("employees", 2, out recsOut, 0, null, ref parameters, ref owner);
            Assert.Equal(2, rows.Length);
            Assert.Equal(2, recsOut);

            parameters = "EMP02";
            // Count -1 means no limit; the scalar EMP02 is wrapped into a one-element array for
            // the ? mark, and Params comes back as an empty string.
            rows = (object[])bridge.AS_GetRecords("employees", -1, out recsOut, 0, "SELECT name FROM employees WHERE company = ?", ref parameters, ref owner);
            Assert.Equal(new object[] { "Marta Diaz" }, (object[])Assert.Single(rows));
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_RowRequestAndGetParams_ReturnRowAndColumns()
        {
            // The value is matched against the table's first column, here id.
            Assert.Equal(new object[] { 3L, "Marta Diaz", "EMP02" }, (object[])bridge.AS_RowRequest("employees", 3, 0, ref owner));
            Assert.Equal(new object[] { "id", "name", "company" }, (object[])bridge.AS_GetParams("employees", ref owner));
        }

        [Fact]
        public void AS_ApplyUpdates_ReturnsDBNullOrRowErrors()
        {
            int errorCount;
            object delta = new object[] { new object[] { 10, "Nuevo", "EMP10" } };
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("employees", delta, -1, out errorCount, ref owner));
            Assert.Equal(0, errorCount);

            // Inserting id 10 again breaks the unique key; the row's SQLite message is returned
            // and counted rather than thrown.
            object[] errors = (object[])bridge.AS_ApplyUpdates("employees", delta, -1, out errorCount, ref owner);
            Assert.Contains("UNIQUE", (string)Assert.Single(errors));
            Assert.Equal(1, errorCount);

            object dataOut;
            string error;
            Login("ADMIN", "admin123", out dataOut, out error);
            // The session is gone after the abort, so the next call times out and the bridge
            // raises that as a COMException.
            RestartHost();
            COMException ex = Assert.Throws<COMException>(() => bridge.AS_ApplyUpdates("employees", new object[] { new object[] { 11, "Otro", "EMP11" } }, -1, out errorCount, ref owner));
            Assert.Contains("TimeoutException", ex.Message);
        }

        [Fact]
        public void AS_DataRequest_SendsDataBackAndDBNullAsEmptyString()
        {
            Assert.Equal(new object[] { "x", 1 }, (object[])bridge.AS_DataRequest("employees", new object[] { "x", 1 }));
            Assert.Equal(new object[] { "" }, (object[])bridge.AS_DataRequest("employees", DBNull.Value));
        }

        [Fact]
        public void AS_Execute_ChangesTableOrRaisesServerText()
        {
            object parameters = new object[] { 20, "Ejecutado", "EMP20" };
            // An object[] Params supplies the ? values in order; reading id 20 back proves the
            // insert.
            bridge.AS_Execute("employees", "INSERT INTO employees VALUES (?, ?, ?)", ref parameters, ref owner);
            Assert.Equal(new object[] { 20L, "Ejecutado", "EMP20" }, (object[])bridge.AS_RowRequest("employees", 20, 0, ref owner));

            // The server's exception text travels in the fault and becomes the COMException
            // message.
            COMException ex = Assert.Throws<COMException>(() => bridge.AS_Execute("employees", "DELET employees", ref parameters, ref owner));
            Assert.Contains("syntax error", ex.Message);
        }

        [Fact]
        public void Dispose_ClosesChannel()
        {
            bridge.Dispose();
            Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
        }

        /// <summary>Under Mono the first call after the host drops the session times out.</summary>
        [Fact]
        public void EjecutarSQL_AfterTimeout_ReportsItWithoutResendingAndReconnectsWithStoredLogin()
        {
            object dataOut;
            string error;
            Login("JPEREZ", "clave456", out dataOut, out error);
            RestartHost();

            // The first call after the restart times out; RecordExit then succeeds and is recorded
            // for JPEREZ, so the bridge logged in again with the credentials it kept.
            COMException ex = Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Contains("TimeoutException", ex.Message);
            Assert.Equal(new object[] { "JPEREZ" }, RecordExit("RECONEXION"));
        }

        [Fact]
        public void EjecutarSQL_AfterDroppedConnection_RaisesLoginErrorWhenLoginNoLongerHolds()
        {
            object dataOut;
            string error;
            Login("JPEREZ", "clave456", out dataOut, out error);
            // Changing the password in the shared database makes the kept login fail when the
            // bridge reconnects.
            Sql("UPDATE users SET password = ? WHERE code = ?", "changed", "JPEREZ");
            RestartHost();
            try
            {
                COMException ex = Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
                Assert.Equal("Invalid user or password", ex.Message);
            }
            finally
            {
                // Restored in finally because the database outlives this test and other tests log
                // in as JPEREZ with this password.
                Sql("UPDATE users SET password = ? WHERE code = ?", "clave456", "JPEREZ");
            }
        }
    }
}
