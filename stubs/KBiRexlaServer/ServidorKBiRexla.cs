// Sustituto del servidor de aplicaciones KBiRexla (contrato IKBiRexlaWCF), que no se puede tener aquí.
// Calcula cada respuesta a partir de su entrada y deja el trabajo de SQL a SQLite (Mono.Data.Sqlite).
// Un proveedor es una tabla de la base de datos.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using KBiRexlaBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KBiRexlaServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKBiRexla : IKBiRexlaWCF
    {
        private static SqliteConnection g_conexion;

        private readonly string g_sesion = Guid.NewGuid().ToString();

        private string g_usuario;

        private string g_empresa = "";

        // Uso: mono KBiRexlaServer.exe PUERTO [ARCHIVO_BD]; sin archivo, la base de datos queda en memoria.
        public static void Main(string[] args)
        {
            SqliteConnection l_conexion = new SqliteConnection("Data Source=" + (args.Length > 1 ? args[1] : ":memory:"));
            l_conexion.Open();
            ServiceHost l_host = Abrir(int.Parse(args[0]), l_conexion);
            Console.WriteLine("Servidor KBiRexla escuchando en " + l_host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        // Abre el servidor en net.tcp://localhost:{puerto}/IKBiRexlaWCF; todas las sesiones comparten la conexión.
        public static ServiceHost Abrir(int pPuerto, SqliteConnection pConexion)
        {
            g_conexion = pConexion;
            int l_cambios;
            Ejecutar("CREATE TABLE IF NOT EXISTS PROGRAMAS (codigo TEXT PRIMARY KEY, ruta TEXT)", new object[0], out l_cambios);

            ServiceHost l_host = new ServiceHost(typeof(ServidorKBiRexla));
            l_host.AddServiceEndpoint(typeof(IKBiRexlaWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + pPuerto + "/IKBiRexlaWCF");
            // NetTcpBinding en Mono deja un TransactionScope en el hilo que abre el ServiceHost y lo completa al
            // cerrarlo; después Transaction.Current falla en ese hilo. Por eso se abre en un hilo aparte.
            Exception l_error = null;
            Thread l_hilo = new Thread(() =>
            {
                try
                {
                    l_host.Open();
                }
                catch (Exception error)
                {
                    l_error = error;
                }
            });
            l_hilo.Start();
            l_hilo.Join();
            if (l_error != null)
                throw l_error;
            return l_host;
        }

        // Ejecuta la sentencia con los parámetros, en orden, sobre sus marcas ?; devuelve una línea por fila.
        private static List<string> Ejecutar(string pStSQL, IEnumerable<object> pParametros, out int pCambios)
        {
            lock (g_conexion)
            {
                using (SqliteCommand l_comando = new SqliteCommand(pStSQL, g_conexion))
                {
                    foreach (object l_valor in pParametros)
                        l_comando.Parameters.Add(new SqliteParameter { Value = l_valor });

                    List<string> l_filas = new List<string>();
                    using (SqliteDataReader l_lector = l_comando.ExecuteReader())
                    {
                        while (l_lector.Read())
                        {
                            string[] l_campos = new string[l_lector.FieldCount];
                            for (int i = 0; i < l_campos.Length; i++)
                                l_campos[i] = Convert.ToString(l_lector.GetValue(i));
                            l_filas.Add(string.Join(";", l_campos));
                        }
                        pCambios = l_lector.RecordsAffected;
                    }
                    return l_filas;
                }
            }
        }

        private void ValidarLogin()
        {
            if (g_usuario == null)
                throw new FaultException("Sesión sin ingreso: por favor ingrese al sistema (ProgramLogin)");
        }

        // Trabajo de un proveedor: un error de SQL llega al cliente como FaultException con el mensaje de SQLite.
        private List<string> Proveedor(string pStSQL, IEnumerable<object> pParametros, out int pCambios)
        {
            ValidarLogin();
            try
            {
                return Ejecutar(pStSQL, pParametros, out pCambios);
            }
            catch (SqliteException error)
            {
                throw new FaultException(error.Message);
            }
        }

        private List<string> Proveedor(string pStSQL, params object[] pParametros)
        {
            int l_cambios;
            return Proveedor(pStSQL, pParametros, out l_cambios);
        }

        private static object[] NoVacios(object[] pValores)
        {
            return Array.FindAll(pValores ?? new object[0], v => v != null && v.ToString() != "");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarLogin();
            List<string> l_errores = new List<string>();
            foreach (string l_fila in Convert.ToString(Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] l_campos = l_fila.Split(';');
                try
                {
                    Proveedor("INSERT INTO " + ProviderName + " VALUES (" + string.Join(",", Array.ConvertAll(l_campos, c => "?")) + ")", l_campos);
                }
                catch (FaultException error)
                {
                    l_errores.Add(error.Message);
                }
            }
            ErrorCount = l_errores.Count;
            return l_errores.Count == 0 ? null : string.Join("\n", l_errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<string> l_filas = Proveedor(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, NoVacios(Params));
            if (Count != -1 && l_filas.Count > Count)
                l_filas.RemoveRange(Count, l_filas.Count - Count);
            RecsOut = l_filas.Count;
            return string.Join("\n", l_filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            string l_condicion = Data != null && Data.Length > 0 ? Convert.ToString(Data[0]) : "";
            return int.Parse(Proveedor("SELECT COUNT(*) FROM " + ProviderName + (l_condicion == "" ? "" : " WHERE " + l_condicion))[0]);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(";", Proveedor("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join(";", Proveedor("PRAGMA table_info(" + ProviderName + ")").ConvertAll(f => f.Split(';')[1]));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return string.Join("\n", Proveedor("SELECT * FROM " + ProviderName + " WHERE rowid = ?", Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            int l_cambios;
            Proveedor(CommandText, NoVacios(new[] { Params }), out l_cambios);
            OwnerData = l_cambios;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (pDataIN == null || pDataIN.Length < 2 || Convert.ToString(pDataIN[0]) == "" || Convert.ToString(pDataIN[1]) == "")
            {
                pStError = "Debe indicar el usuario y la clave";
                return 1;
            }
            g_usuario = pDataIN[0].ToString();
            pDataOUT = new object[] { g_usuario, g_sesion };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Proveedor("CREATE TABLE IF NOT EXISTS SALIDAS (usuario TEXT, empresa TEXT, programa TEXT, fecha TEXT)");
            Proveedor("INSERT INTO SALIDAS VALUES (?, ?, ?, ?)", g_usuario, g_empresa, pStCodProg, DateTime.Now.ToString("s"));
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Array.ConvertAll(pArrPrograma, p => (object)string.Join("", Proveedor("SELECT ruta FROM PROGRAMAS WHERE codigo = ?", p)));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarLogin();
            g_empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarLogin();
            pDataOUT = null;
            pStError = "";
            try
            {
                int l_cambios;
                pDataOUT = Ejecutar(Convert.ToString(pDataIN[0]), new ArraySegment<object>(pDataIN, 1, pDataIN.Length - 1), out l_cambios).ConvertAll(f => (object)f).ToArray();
                return 0;
            }
            catch (SqliteException error)
            {
                pStError = error.Message;
                return 1;
            }
        }
    }
}
