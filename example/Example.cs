// Hace la parte del cliente Delphi MIDAS: carga KBiRexlaBD.KBiRexla y ejecuta cada trabajo una vez.
// Uso: mono Example.exe SERVIDOR PUERTO USUARIO CLAVE
using System;
using KBiRexlaBD;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Prints arrays as their elements joined by " | " and any other value through
        /// Convert.ToString, so a null result leaves the text after the colon empty.
        /// </summary>
        private static void Mostrar(string pStTrabajo, object pValor)
        {
            object[] l_arreglo = pValor as object[];
            Console.WriteLine(pStTrabajo + ": " + (l_arreglo == null ? Convert.ToString(pValor) : string.Join(" | ", l_arreglo)));
        }

        public static void Main(string[] args)
        {
            KBiRexla l_rexla = new KBiRexla();
            // Takes the server from args[0] and the port from args[1]; args[2] and args[3] are the
            // user and password, so fewer than four arguments throw IndexOutOfRangeException.
            l_rexla.Set_Appserver(args[0], args[1]);

            object l_datos;
            string l_error;
            // A return of 1 means the login failed and l_error holds the reason; the program stops
            // here because the later calls need a logged-in session.
            if (l_rexla.ProgramLogin(new object[] { args[2], args[3] }, out l_datos, out l_error) == 1)
            {
                Console.WriteLine("ProgramLogin: " + l_error);
                return;
            }
            Mostrar("ProgramLogin", l_datos);

            // Creates the table, inserts two rows with the four values bound in order to the ?
            // marks, then selects them; only the result of the SELECT is shown.
            l_rexla.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS CLIENTES (codigo INTEGER, nombre TEXT)" }, out l_datos, out l_error);
            l_rexla.EjecutarSQL(new object[] { "INSERT INTO CLIENTES VALUES (?, ?), (?, ?)", 1, "Ana", 2, "Luis" }, out l_datos, out l_error);
            l_rexla.EjecutarSQL(new object[] { "SELECT * FROM CLIENTES" }, out l_datos, out l_error);
            Mostrar("EjecutarSQL", l_datos);

            Mostrar("AS_GetProviderNames", l_rexla.AS_GetProviderNames());

            int l_cantidad;
            object l_parametros = DBNull.Value;
            object l_owner = null;
            Mostrar("AS_GetRecords", l_rexla.AS_GetRecords("CLIENTES", -1, out l_cantidad, 0, "", ref l_parametros, ref l_owner));
            Mostrar("AS_GetRecords, registros", l_cantidad);

            // The delta is one row whose fields are separated by semicolons, so "3;Carlos" adds
            // the row codigo 3, nombre Carlos.
            Mostrar("AS_ApplyUpdates", l_rexla.AS_ApplyUpdates("CLIENTES", "3;Carlos", -1, out l_cantidad, ref l_owner));
            Mostrar("AS_ApplyUpdates, errores", l_cantidad);

            Mostrar("AS_GetParams", l_rexla.AS_GetParams("CLIENTES", ref l_owner));
            Mostrar("AS_RowRequest", l_rexla.AS_RowRequest("CLIENTES", 2, 0, ref l_owner));
            Mostrar("AS_DataRequest", l_rexla.AS_DataRequest("CLIENTES", new object[] { "codigo > 1" }));

            // The single value 2 is bound to the ? mark, and the count of changed rows comes back
            // through l_owner.
            l_parametros = 2;
            l_rexla.AS_Execute("CLIENTES", "UPDATE CLIENTES SET nombre = upper(nombre) WHERE codigo = ?", ref l_parametros, ref l_owner);
            Mostrar("AS_Execute, filas cambiadas", l_owner);

            Mostrar("Generic", l_rexla.Generic(new object[] { "a", "b" }, out l_datos));
            Mostrar("Generic, datos", l_datos);

            Mostrar("BuscarFechaServidor", l_rexla.BuscarFechaServidor());

            // The company set here is recorded, with the user and program, in the SALIDAS row
            // written by ActualizarSalidas.
            l_rexla.AsignaEmpresa(new object[] { "01" });
            l_rexla.ActualizarSalidas("PRG01");
            l_rexla.EjecutarSQL(new object[] { "SELECT * FROM SALIDAS" }, out l_datos, out l_error);
            Mostrar("AsignaEmpresa y ActualizarSalidas", l_datos);

            l_rexla.EjecutarSQL(new object[] { "INSERT OR REPLACE INTO PROGRAMAS VALUES ('PRG01', 'C:\\Kactus\\PRG01.exe')" }, out l_datos, out l_error);
            // PRG02 has no row in PROGRAMAS, so its path comes back empty.
            l_rexla.BuscarPathProgramaArreglo(new object[] { "PRG01", "PRG02" }, "", "", args[2], out l_datos);
            Mostrar("BuscarPathProgramaArreglo", l_datos);

            Mostrar("GenerarRMT", l_rexla.GenerarRMT(new object[] { "x", "y", "z" }));

            l_rexla.Dispose();
        }
    }
}
