// Plays the host's part: the legacy COM client creates KNmIcalt and calls it (there is no COM here).
using KNmIcaltBD;
using System;
using System.Linq;
using System.Runtime.InteropServices;

class Example
{
    // Example HOST PORT USER PASSWORD [SQL ...]
    static void Main(string[] args)
    {
        // kn is disposed when the block ends, also on the early return after a rejected login.
        using (KNmIcalt kn = new KNmIcalt())
        {
            try
            {
                kn.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                // ProgramLogin gives 0 on success and 1 on rejection, with the server's reason in
                // error.
                int respuesta = kn.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + respuesta + " " + error);
                if (respuesta == 1)
                    return;
                Console.WriteLine("BuscarFechaServidor: " + kn.BuscarFechaServidor());
                // Every argument after the fourth runs as its own statement, in order.
                foreach (string sql in args.Skip(4))
                {
                    respuesta = kn.EjecutarSQL(new object[] { sql }, out datos, out error);
                    // On success datos holds rows, or, for a statement without result columns, a
                    // one-element array with the rows affected, as the server's Ejecutar returns.
                    Console.WriteLine("EjecutarSQL " + sql + ": " + (respuesta == 1 ? error : Filas(datos)));
                }
                foreach (object proveedor in (object[])kn.AS_GetProviderNames())
                {
                    int registros;
                    object parametros = DBNull.Value, ownerData = null;
                    // Count -1 asks for every row, and an empty CommandText asks for the whole
                    // provider table.
                    Console.WriteLine("AS_GetRecords " + proveedor + ": " + Filas(kn.AS_GetRecords((string)proveedor, -1, out registros, 0, "", ref parametros, ref ownerData)));
                }
            }
            catch (COMException ex)
            {
                Console.WriteLine("COMException: " + ex.Message);
            }
        }
    }

    static string Filas(object filas)
    {
        // Rows { 1, "uno" } and { 2, "dos" } print as "1, uno | 2, dos", and an item that is not
        // an array prints as itself.
        return string.Join(" | ", ((object[])filas).Select(f => f is object[] ? string.Join(", ", (object[])f) : f));
    }
}
