using AppServer;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmIcaltBD.Tests
{
    /// <summary>
    /// Drives KNmIcalt as the legacy client does, against the stand-in application server hosted
    /// in this process on a loopback port with a database file of its own.
    /// </summary>
    public class KNmIcaltTests : IDisposable
    {
        /// <summary>
        /// A fixed port works because xUnit runs the tests of one class one after another, and each
        /// Dispose closes the host before the next constructor opens it.
        /// </summary>
        const int Puerto = 18090;
        /// <summary>
        /// GetTempFileName creates an empty file, which SQLite opens as an empty database.
        /// </summary>
        readonly string baseDatos = Path.GetTempFileName();
        readonly KNmIcalt kn = new KNmIcalt();
        ServiceHost host;
        object ownerData;

        public KNmIcaltTests()
        {
            // Iniciar also stores the file path in the server's static field, so Reiniciar reopens
            // the same database.
            host = ServidorAplicaciones.Iniciar(Puerto, baseDatos);
            kn.Set_Appserver("localhost", Puerto.ToString());
        }

        public void Dispose()
        {
            kn.Dispose();
            host.Close();
            File.Delete(baseDatos);
        }

        int Login(string clave, out object datos, out string error)
        {
            return kn.ProgramLogin(new object[] { "ana", clave }, out datos, out error);
        }

        void Login()
        {
            object datos;
            string error;
            Assert.Equal(0, Login("clave", out datos, out error));
        }

        object[] Sql(string sql, params object[] valores)
        {
            // The statement goes first and its parameters after it, since the server binds
            // everything after the first element to the ? placeholders. For example, Sql("… where
            // id = ?", 1) sends { sql, 1 }.
            object datos;
            string error;
            Assert.Equal(0, kn.EjecutarSQL(new object[] { sql }.Concat(valores).ToArray(), out datos, out error));
            return (object[])datos;
        }

        void CrearTabla()
        {
            Login();
            // Because id is a primary key, inserting an existing id fails, which
            // Escrituras_ApplyUpdatesYExecute relies on.
            Sql("create table t (id integer primary key, nombre text)");
            Sql("insert into t values (1, 'uno'), (2, 'dos')");
        }

        object GetRecords(string commandText, ref object parametros)
        {
            int registros;
            // With Count -1 the server returns every row, and the assert checks that RecsOut
            // matches the rows returned.
            object filas = kn.AS_GetRecords("t", -1, out registros, 0, commandText, ref parametros, ref ownerData);
            Assert.Equal(((object[])filas).Length, registros);
            return filas;
        }

        void Reiniciar()
        {
            host.Close();
            host = ServidorAplicaciones.Iniciar(Puerto, baseDatos);
        }

        [Fact]
        public void SetAppserver_ConectaConElServidor()
        {
            // The server answers with its own DateTime.Now, so a one-minute window on the same
            // machine is enough.
            Assert.InRange(kn.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramLogin_AceptaYRechaza()
        {
            object datos;
            string error;
            Assert.Equal(0, Login("clave", out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal(1, Login("", out datos, out error));
            Assert.Equal("Usuario o clave inválidos", error);
        }

        [Fact]
        public void AS_GetRecords_NormalizaParamsYLosLimpia()
        {
            CrearTabla();
            object parametros = DBNull.Value;
            // SQLite integers come back as long, hence 1L and 2L. The test expects a null
            // commandText to read the whole table and DBNull.Value params to come back as "".
            Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, "dos" } }, GetRecords(null, ref parametros));
            Assert.Equal("", parametros);
            // A single value rather than an array is bound to the one placeholder, so only row 2
            // matches.
            parametros = 2;
            Assert.Equal(new object[] { new object[] { "dos" } }, GetRecords("select nombre from t where id = ?", ref parametros));
            Assert.Equal("", parametros);
        }

        [Fact]
        public void Lecturas_ProveedoresParametrosFilasYDatos()
        {
            CrearTabla();
            object parametros = 2;
            GetRecords("select * from t where id = ?", ref parametros);
            Assert.Equal(new object[] { "t" }, kn.AS_GetProviderNames());
            // AS_GetParams returns what the last AS_GetRecords stored for t. The 2 stays an int
            // because it never went through SQLite.
            Assert.Equal(new object[] { 2 }, kn.AS_GetParams("t", ref ownerData));
            // The server compares Row with the first column as strings, so 1 matches 1L.
            Assert.Equal(new object[] { new object[] { 1L, "uno" } }, kn.AS_RowRequest("t", 1, 0, ref ownerData));
            Assert.Equal(new object[] { "" }, kn.AS_DataRequest("t", DBNull.Value));
        }

        [Fact]
        public void Escrituras_ApplyUpdatesYExecute()
        {
            CrearTabla();
            int errores;
            // With no failed inserts the server returns null, which the test expects to arrive as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, kn.AS_ApplyUpdates("t", new object[] { new object[] { 3, "tres" } }, -1, out errores, ref ownerData));
            Assert.Equal(0, errores);
            // Inserting id 1 fails and id 4 succeeds. MaxErrors -1 never stops the loop, so
            // ErrorCount is 1 and the reply holds SQLite's constraint message.
            object respuesta = kn.AS_ApplyUpdates("t", new object[] { new object[] { 1, "otra" }, new object[] { 4, "cuatro" } }, -1, out errores, ref ownerData);
            Assert.Equal(1, errores);
            Assert.Contains("constraint", (string)((object[])respuesta)[0], StringComparison.OrdinalIgnoreCase);
            object parametros = new object[] { 2 };
            kn.AS_Execute("t", "delete from t where id = ?", ref parametros, ref ownerData);
            // Row 3 comes from the first AS_ApplyUpdates, row 4 from the second, and row 2 was
            // deleted through the bound parameter.
            Assert.Equal(new object[] { 1L, 3L, 4L }, Sql("select id from t order by id").Select(f => ((object[])f)[0]));
        }

        [Fact]
        public void EjecutarSQL_FilasYErrorDeSQLite()
        {
            CrearTabla();
            Assert.Equal(new object[] { new object[] { "uno" } }, Sql("select nombre from t where id = ?", 1));
            object datos;
            string error;
            // An SQL error comes back as 1 with SQLite's message in error, and no exception is
            // thrown.
            Assert.Equal(1, kn.EjecutarSQL(new object[] { "select * from nada" }, out datos, out error));
            Assert.Contains("no such table: nada", error);
        }

        [Fact]
        public void LlamadasDeSesionYPrograma()
        {
            Login();
            kn.AsignaEmpresa(new object[] { "01" });
            kn.ActualizarSalidas("nomina");
            object datos;
            kn.BuscarPathProgramaArreglo(new object[] { "nomina" }, "-p", "A", "ana", out datos);
            Assert.Equal(new object[] { "nomina.exe -p" }, datos);
            Assert.Equal(3, kn.GenerarRMT(new object[] { 1, 2, 3 }));
            // The test expects DBNull.Value to reach the server as { "" }, one element, so Generic
            // returns 1 and echoes it.
            Assert.Equal(1, kn.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void Reconexion_IngresaDeNuevoConLosDatosGuardados()
        {
            CrearTabla();
            Reiniciar();
            object parametros = DBNull.Value;
            // After the restart the new session has not signed in, yet the test expects the read
            // to succeed with the first login's data, and the same for EjecutarSQL after the next
            // restart.
            Assert.Equal(2, ((object[])GetRecords("", ref parametros)).Length);
            Reiniciar();
            Assert.Equal(2, Sql("select * from t").Length);
            Reiniciar();
            object datos;
            // After a third restart the test expects a COMException with the inactivity message
            // instead.
            COMException ex = Assert.Throws<COMException>(() => kn.Generic(new object[] { 1 }, out datos));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        [Fact]
        public void Reconexion_LoginRechazadoLanzaElTextoDelServidor()
        {
            object datos;
            string error;
            // The rejected login is still recorded. After the restart the test expects the
            // server's rejection text as the COMException message.
            Login("", out datos, out error);
            Reiniciar();
            object parametros = DBNull.Value;
            Assert.Equal("Usuario o clave inválidos", Assert.Throws<COMException>(() => GetRecords("", ref parametros)).Message);
        }

        [Fact]
        public void Fallos_LleganComoCOMException()
        {
            object datos;
            string error;
            // A client that Set_Appserver was never called on fails with a COMException.
            Assert.Throws<COMException>(() => new KNmIcalt().BuscarFechaServidor());
            Login();
            object parametros = DBNull.Value;
            // Unlike EjecutarSQL, AS_GetRecords reports an SQL error by throwing.
            Assert.Contains("no such table", Assert.Throws<COMException>(() => GetRecords("select * from nada", ref parametros)).Message);
            Assert.Throws<COMException>(() => kn.ProgramLogin("ana", out datos, out error));
            Assert.Throws<COMException>(() => kn.AS_DataRequest("t", "texto"));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            kn.Dispose();
            // Calls made after Dispose also fail with a COMException.
            Assert.Throws<COMException>(() => kn.BuscarFechaServidor());
        }
    }
}
