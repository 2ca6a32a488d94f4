// Stand-in for the application server (the IKNmIcaltWCF service), which can't be had here: a small
// working replacement that serves KNmIcalt over net.tcp and runs its SQL on a SQLite file through
// Mono.Data.Sqlite. Sign-in is not rebuilt: any non-empty user and password are accepted.
using KactusDiscovery;
using KNmIcaltBD.ServiceReference;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicaciones : IKNmIcaltWCF
    {
        static string baseDatos;

        bool sesionIniciada;
        readonly Dictionary<string, object> parametros = new Dictionary<string, object>();

        #region Servidor

        /// <summary>
        /// Hosts the service at net.tcp://localhost:{puerto}/IKNmIcaltWCF, the address
        /// ServiceWrapper builds, with its SQL on the SQLite file baseDatos.
        /// </summary>
        public static ServiceHost Iniciar(int puerto, string archivo)
        {
            baseDatos = archivo;
            ServiceHost host = new ServiceHost(typeof(ServidorAplicaciones));
            TiposConocidos.Aplicar(host.AddServiceEndpoint(typeof(IKNmIcaltWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/IKNmIcaltWCF"));
            host.Open();
            return host;
        }

        // AppServer.exe [puerto (8090)] [base de datos (appserver.db)]: runs until standard input ends.
        static void Main(string[] args)
        {
            ServiceHost host = Iniciar(args.Length > 0 ? int.Parse(args[0]) : 8090, args.Length > 1 ? args[1] : "appserver.db");
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address);
            while (Console.ReadLine() != null) { }
            host.Close();
        }

        void Registrar(string operacion, params object[] valores)
        {
            Console.WriteLine(operacion + " " + string.Join(" ", valores));
        }

        void VerificarSesion()
        {
            if (!sesionIniciada)
                throw new FaultException("Sesión no iniciada");
        }

        /// <summary>
        /// Runs sql with valores bound in order to its ? placeholders. A query gives at most
        /// maximo rows (all when it is negative), each an object[] of column values; any other
        /// statement gives { rows affected }.
        /// </summary>
        object[] Ejecutar(string sql, object[] valores, int maximo)
        {
            using (SqliteConnection conexion = new SqliteConnection("Data Source=" + baseDatos))
            using (SqliteCommand comando = new SqliteCommand(sql, conexion))
            {
                conexion.Open();
                foreach (object valor in valores ?? new object[0])
                    comando.Parameters.Add(new SqliteParameter { Value = valor });
                using (SqliteDataReader lector = comando.ExecuteReader())
                {
                    if (lector.FieldCount == 0)
                        return new object[] { lector.RecordsAffected };
                    List<object> filas = new List<object>();
                    while ((maximo < 0 || filas.Count < maximo) && lector.Read())
                    {
                        object[] fila = new object[lector.FieldCount];
                        lector.GetValues(fila);
                        filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                    }
                    return filas.ToArray();
                }
            }
        }

        #endregion

        #region IAppServer

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName, MaxErrors);
            VerificarSesion();
            ErrorCount = 0;
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                if (MaxErrors >= 0 && ErrorCount > MaxErrors)
                    break;
                try
                {
                    Ejecutar("insert into " + ProviderName + " values (" + string.Join(", ", fila.Select(v => "?")) + ")", fila, -1);
                }
                catch (SqliteException ex)
                {
                    ErrorCount++;
                    errores.Add(ex.Message);
                }
            }
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName, Count, CommandText);
            VerificarSesion();
            parametros[ProviderName] = Params;
            object[] filas = Ejecutar(CommandText == "" ? "select * from " + ProviderName : CommandText, Params, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName);
            VerificarSesion();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            VerificarSesion();
            return Ejecutar("select name from sqlite_master where type = ?", new object[] { "table" }, -1).Select(f => ((object[])f)[0]).ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName);
            VerificarSesion();
            object valores;
            parametros.TryGetValue(ProviderName, out valores);
            return valores;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName, Row, RequestType);
            VerificarSesion();
            return Ejecutar("select * from " + ProviderName, null, -1).Where(f => Convert.ToString(((object[])f)[0]) == Convert.ToString(Row)).ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName, CommandText);
            VerificarSesion();
            parametros[ProviderName] = Params;
            Ejecutar(CommandText, Params as object[] ?? new[] { Params }, -1);
        }

        #endregion

        #region IKNmIcalt

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", pDataIN[0]);
            sesionIniciada = pDataIN.Length > 1 && !string.IsNullOrEmpty(pDataIN[0] as string) && !string.IsNullOrEmpty(pDataIN[1] as string);
            pDataOUT = sesionIniciada ? new object[] { pDataIN[0] } : null;
            pStError = sesionIniciada ? "" : "Usuario o clave inválidos";
            return sesionIniciada ? 0 : 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", pDataIN.Length);
            VerificarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
            VerificarSesion();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", string.Join(",", pArrPrograma), pStParams, pStTipUsua, pStCodUsua);
            VerificarSesion();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", string.Join(",", pDataIN));
            VerificarSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", pDataIN[0]);
            VerificarSesion();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", pDataIN[0]);
            VerificarSesion();
            try
            {
                pDataOUT = Ejecutar((string)pDataIN[0], pDataIN.Skip(1).ToArray(), -1);
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }

        #endregion
    }
}
