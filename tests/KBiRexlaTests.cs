/*
 * Each test drives the KBiRexla client against a stub server on a real net.tcp port, backed by an
 * in-memory SQLite database. xUnit builds a new instance for each test, so the constructor gives
 * every test its own free port, connection and host, and Dispose tears them down afterwards. Most
 * tests log in first, because the server rejects calls from a session without a login. They then
 * call one client method and compare its result with what the server computes from the database.
 * Some tests close or restart the host to check how the client reports or recovers from a lost
 * connection.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KBiRexlaBD;
using KBiRexlaServer;
using Mono.Data.Sqlite;
using Xunit;

namespace KBiRexlaBD.Tests
{
    // Cada prueba pasa por KBiRexla como lo une el programa: Set_Appserver -> ServiceWrapper -> servidor sustituto.
    public class KBiRexlaTests : IDisposable
    {
        /// <summary>
        /// An in-memory database lives only while this connection is open, so closing it in Dispose
        /// drops every table and the next test starts empty.
        /// </summary>
        private readonly SqliteConnection g_conexion = new SqliteConnection("Data Source=:memory:");

        private readonly int g_puerto;

        private ServiceHost g_host;

        private readonly KBiRexla g_rexla = new KBiRexla();

        public KBiRexlaTests()
        {
            // Binding to port 0 makes the OS choose a free port, which is read back; the listener
            // is then stopped so that the server can bind to that port.
            TcpListener l_libre = new TcpListener(IPAddress.Loopback, 0);
            l_libre.Start();
            g_puerto = ((IPEndPoint)l_libre.LocalEndpoint).Port;
            l_libre.Stop();

            g_conexion.Open();
            // Abrir also creates the PROGRAMAS table, which is why the provider list expects
            // "CLIENTES;PROGRAMAS" after the test creates CLIENTES.
            g_host = ServidorKBiRexla.Abrir(g_puerto, g_conexion);
            g_rexla.Set_Appserver("localhost", g_puerto.ToString());
        }

        /// <summary>
        /// Releases the objects in reverse order of creation: the client channel, then the host,
        /// then the connection that holds the data.
        /// </summary>
        public void Dispose()
        {
            g_rexla.Dispose();
            g_host.Close();
            g_conexion.Close();
        }

        /// <summary>
        /// The server keeps the login per session, so every later call on this client counts as
        /// logged in as "ana".
        /// </summary>
        private void Ingresar()
        {
            object l_datos;
            string l_error;
            Assert.Equal(0, g_rexla.ProgramLogin(new object[] { "ana", "clave" }, out l_datos, out l_error));
        }

        /// <summary>
        /// The first element is the SQL text and the rest are values bound in order to its ? marks;
        /// each returned element is one row with its fields joined by ';'.
        /// </summary>
        private object[] Sql(params object[] pDataIN)
        {
            object l_datos;
            string l_error;
            Assert.Equal(0, g_rexla.EjecutarSQL(pDataIN, out l_datos, out l_error));
            return (object[])l_datos;
        }

        // Ingresa y deja la tabla CLIENTES con dos filas.
        private void IngresarConClientes()
        {
            Ingresar();
            // There is no IF NOT EXISTS, which works only because each test starts with an empty
            // database.
            Sql("CREATE TABLE CLIENTES (codigo INTEGER, nombre TEXT)");
            Sql("INSERT INTO CLIENTES VALUES (?, ?), (?, ?)", 1, "Ana", 2, "Luis");
        }

        [Fact]
        public void ProgramLogin_DevuelveLosDatosDelServidorOElTextoDelError()
        {
            object l_datos;
            string l_error;
            Assert.Equal(0, g_rexla.ProgramLogin(new object[] { "ana", "clave" }, out l_datos, out l_error));
            Assert.Equal("ana", ((object[])l_datos)[0]);
            // The second element is the session identifier, a new GUID per session, so the test
            // checks only that it is not empty.
            Assert.NotEqual("", ((object[])l_datos)[1]);

            Assert.Equal(1, g_rexla.ProgramLogin(new object[] { "", "clave" }, out l_datos, out l_error));
            Assert.Contains("usuario", l_error);

            // With the host closed, the test expects the client to return 1 with a non-empty error
            // rather than throw.
            g_host.Close();
            Assert.Equal(1, g_rexla.ProgramLogin(new object[] { "ana", "clave" }, out l_datos, out l_error));
            Assert.NotEqual("", l_error);
        }

        [Fact]
        public void EjecutarSQL_DevuelveLasFilasOElError()
        {
            IngresarConClientes();
            // The value 1 binds to the ? mark, so only codigo 2 matches and the row comes back as
            // "2;Luis".
            Assert.Equal(new object[] { "2;Luis" }, Sql("SELECT * FROM CLIENTES WHERE codigo > ?", 1));

            object l_datos;
            string l_error;
            // The misspelled keyword makes SQLite throw; EjecutarSQL catches it, returns 1 and
            // passes on the SQLite message, which names the token "SELEC".
            Assert.Equal(1, g_rexla.EjecutarSQL(new object[] { "SELEC 1" }, out l_datos, out l_error));
            Assert.Contains("SELEC", l_error);
        }

        [Fact]
        public void AS_GetProviderNames_DevuelveLasTablas()
        {
            IngresarConClientes();
            Assert.Equal("CLIENTES;PROGRAMAS", g_rexla.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecords_DevuelveLosRegistrosYSuCantidad()
        {
            IngresarConClientes();
            int l_cantidad;
            object l_parametros = DBNull.Value;
            object l_owner = null;
            // A Count of 1 trims the two rows to "1;Ana" and sets RecsOut to 1.
            Assert.Equal("1;Ana", g_rexla.AS_GetRecords("CLIENTES", 1, out l_cantidad, 0, null, ref l_parametros, ref l_owner));
            Assert.Equal(1, l_cantidad);

            l_parametros = 2;
            Assert.Equal("Luis", g_rexla.AS_GetRecords("CLIENTES", -1, out l_cantidad, 0, "SELECT nombre FROM CLIENTES WHERE codigo = ?", ref l_parametros, ref l_owner));
            // The test expects the ref Params to come back as an empty string after the call.
            Assert.Equal("", l_parametros);
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionConSuMensaje()
        {
            Ingresar();
            int l_cantidad;
            object l_parametros = DBNull.Value;
            object l_owner = null;
            // The missing table makes SQLite fail, and the server turns that into a fault carrying
            // the message; the test expects the client to raise a COMException whose message still
            // names NO_EXISTE.
            COMException l_error = Assert.Throws<COMException>(() => g_rexla.AS_GetRecords("NO_EXISTE", -1, out l_cantidad, 0, "", ref l_parametros, ref l_owner));
            Assert.Contains("NO_EXISTE", l_error.Message);
        }

        [Fact]
        public void AS_ApplyUpdates_DevuelveLosErrores()
        {
            IngresarConClientes();
            int l_errores;
            object l_owner = null;
            // The server returns null when no row fails, and the test expects the client to give
            // DBNull.Value for it.
            Assert.Equal(DBNull.Value, g_rexla.AS_ApplyUpdates("CLIENTES", "3;Carlos", -1, out l_errores, ref l_owner));
            Assert.Equal(0, l_errores);
            Assert.Equal(new object[] { "Carlos" }, Sql("SELECT nombre FROM CLIENTES WHERE codigo = 3"));

            // "4;Eva;sobra" has three fields for a two-column table, so its insert fails and is
            // counted, while "5;Juan" succeeds; the result is the joined error text with
            // ErrorCount 1.
            Assert.IsType<string>(g_rexla.AS_ApplyUpdates("CLIENTES", "4;Eva;sobra\n5;Juan", -1, out l_errores, ref l_owner));
            Assert.Equal(1, l_errores);
        }

        [Fact]
        public void AS_GetParams_DevuelveLasColumnas()
        {
            IngresarConClientes();
            object l_owner = null;
            Assert.Equal("codigo;nombre", g_rexla.AS_GetParams("CLIENTES", ref l_owner));
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFila()
        {
            IngresarConClientes();
            object l_owner = null;
            // Row is matched against rowid; the two rows inserted into the fresh table got rowids
            // 1 and 2, so 2 selects "2;Luis".
            Assert.Equal("2;Luis", g_rexla.AS_RowRequest("CLIENTES", 2, 0, ref l_owner));
        }

        [Fact]
        public void AS_DataRequest_DevuelveLaRespuestaDelServidor()
        {
            IngresarConClientes();
            Assert.Equal(1, g_rexla.AS_DataRequest("CLIENTES", new object[] { "codigo > 1" }));
            // The test expects DBNull.Value to count with no condition, which gives both rows.
            Assert.Equal(2, g_rexla.AS_DataRequest("CLIENTES", DBNull.Value));
        }

        [Fact]
        public void AS_Execute_DevuelveLasFilasCambiadas()
        {
            IngresarConClientes();
            object l_parametros = 2;
            object l_owner = null;
            g_rexla.AS_Execute("CLIENTES", "UPDATE CLIENTES SET nombre = upper(nombre) WHERE codigo = ?", ref l_parametros, ref l_owner);
            // The UPDATE matches only codigo 2, so the server stores the row count 1 in OwnerData.
            Assert.Equal(1, l_owner);
            Assert.Equal(new object[] { "LUIS" }, Sql("SELECT nombre FROM CLIENTES WHERE codigo = 2"));
        }

        [Fact]
        public void Generic_DevuelveElCodigoYLosDatos()
        {
            Ingresar();
            object l_datos;
            Assert.Equal(2, g_rexla.Generic(new object[] { "a", "b" }, out l_datos));
            Assert.Equal(new object[] { "a", "b" }, l_datos);

            // The test expects DBNull.Value to reach the server as a one-element array holding "",
            // which is echoed back with length 1.
            Assert.Equal(1, g_rexla.Generic(DBNull.Value, out l_datos));
            Assert.Equal(new object[] { "" }, l_datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Ingresar();
            // The server returns its own DateTime.Now; the one-minute window absorbs the time the
            // call takes.
            Assert.InRange(g_rexla.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresa_YActualizarSalidas_QuedanEnElServidor()
        {
            Ingresar();
            g_rexla.AsignaEmpresa(new object[] { "01" });
            g_rexla.ActualizarSalidas("PRG01");
            // The row holds the user, company, program and a timestamp; the timestamp varies, so
            // only the prefix is compared.
            Assert.StartsWith("ana;01;PRG01;", (string)Sql("SELECT * FROM SALIDAS")[0]);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnaRutaPorPrograma()
        {
            Ingresar();
            Sql("INSERT INTO PROGRAMAS VALUES ('PRG01', '/kactus/prg01')");
            object l_datos;
            g_rexla.BuscarPathProgramaArreglo(new object[] { "PRG01", "PRG02" }, "", "", "ana", out l_datos);
            // PRG02 has no row, so the server joins an empty list and returns "" for it.
            Assert.Equal(new object[] { "/kactus/prg01", "" }, l_datos);
        }

        [Fact]
        public void GenerarRMT_DevuelveElCodigoDelServidor()
        {
            Ingresar();
            Assert.Equal(3, g_rexla.GenerarRMT(new object[] { "x", "y", "z" }));
        }

        /// <summary>
        /// Reopens the host on the same port and connection, so the data survives but server-side
        /// sessions, and with them the login, are lost.
        /// </summary>
        private void ReiniciarServidor()
        {
            g_host.Close();
            g_host = ServidorKBiRexla.Abrir(g_puerto, g_conexion);
        }

        [Fact]
        public void ConexionPerdida_SeReconectaConElUltimoLogin()
        {
            IngresarConClientes();
            int l_cantidad;
            object l_parametros = DBNull.Value;
            object l_owner = null;

            ReiniciarServidor();
            // After the restart, the test expects the client to reconnect and log in again with
            // the last credentials before reading the records.
            Assert.Equal("1;Ana\n2;Luis", g_rexla.AS_GetRecords("CLIENTES", -1, out l_cantidad, 0, "", ref l_parametros, ref l_owner));

            ReiniciarServidor();
            Assert.Equal(new object[] { "1;Ana" }, Sql("SELECT * FROM CLIENTES WHERE codigo = 1"));

            ReiniciarServidor();
            object l_datos;
            // After a third restart, the test expects the call to fail with a COMException
            // carrying this message instead of reconnecting.
            COMException l_error = Assert.Throws<COMException>(() => g_rexla.Generic(new object[] { "a" }, out l_datos));
            Assert.Contains("El tiempo de inactividad ha sido superado", l_error.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Ingresar();
            g_rexla.Dispose();
            // Reads the client's private field com by reflection and expects it to be a client
            // channel in the Closed state after Dispose.
            object l_canal = typeof(KBiRexla).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g_rexla);
            Assert.Equal(CommunicationState.Closed, ((IClientChannel)l_canal).State);
        }
    }
}
