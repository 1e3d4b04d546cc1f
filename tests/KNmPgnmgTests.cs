/*
 * Tests KNmPgnmg end to end against a ServidorKactus host that is started on a free loopback port.
 * Each test logs in with its own client, so each gets its own server session, but all of them
 * share the server's single static in-memory database. That is why every test creates a table with
 * a different name. Some tests abort the shared static host and start it again on the same port,
 * to check how the client handles a dropped session.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmPgnmgBD;
using Xunit;

namespace Tests
{
    public class KNmPgnmgTests
    {
        /// <summary>
        /// This field is initialized before host because static fields run in text order; if it
        /// moved below host, Iniciar would get an unset port of 0.
        /// </summary>
        private static readonly int puerto = PuertoLibre();
        private static ServiceHost host = ServidorKactus.Iniciar(puerto);

        /// <summary>
        /// Binding to port 0 lets the OS choose an unused loopback port; the code reads that port
        /// back and stops the listener so the server can take it.
        /// </summary>
        private static int PuertoLibre()
        {
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int libre = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return libre;
        }

        /// <summary>
        /// Ignores the login result, so Conectar("") returns a client whose login failed, which
        /// some tests use to provoke the missing-login fault.
        /// </summary>
        private static KNmPgnmg Conectar(string usuario = "ana")
        {
            var kactus = new KNmPgnmg();
            kactus.Set_Appserver("localhost", puerto.ToString());
            object salida;
            string error;
            kactus.ProgramLogin(new object[] { usuario, "clave" }, out salida, out error);
            return kactus;
        }

        /// <summary>
        /// Asserts that EjecutarSQL succeeded; the output holds one '|'-joined string per row for a
        /// query, or a single affected-row count for any other statement.
        /// </summary>
        private static object[] Sql(KNmPgnmg kactus, string sql)
        {
            object salida;
            string error;
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { sql }, out salida, out error));
            return (object[])salida;
        }

        [Fact]
        public void ProgramLoginIngresaYRechazaSinUsuario()
        {
            var kactus = new KNmPgnmg();
            kactus.Set_Appserver("localhost", puerto.ToString());
            object salida;
            string error;
            // An empty input array carries no user name, so the server returns 1 along with its
            // missing-user message.
            Assert.Equal(1, kactus.ProgramLogin(new object[0], out salida, out error));
            Assert.Equal("Falta el usuario", error);
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            Assert.Equal(new object[] { "ana" }, (object[])salida);
            Assert.Equal("", error);

            //Con Mono el canal se conecta en Set_Appserver: el servidor cae despues.
            host.Abort();
            // After the abort, the test expects the call to report the failure through error,
            // returning 0 with an output of 0, instead of throwing.
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            Assert.Equal(0, salida);
            Assert.NotEmpty(error);
            // Restarts the shared host on the same port so that later tests have a server.
            host = ServidorKactus.Iniciar(puerto);
        }

        [Fact]
        public void GenericDevuelveLosDatos()
        {
            var kactus = Conectar();
            object salida;
            Assert.Equal(2, kactus.Generic(new object[] { "a", "b" }, out salida));
            Assert.Equal(new object[] { "a", "b" }, (object[])salida);
            // DBNull.Value is expected to reach the server as the one-element array { "" }, which
            // Generic echoes back with a length of 1.
            Assert.Equal(1, kactus.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, (object[])salida);
        }

        [Fact]
        public void BuscarFechaServidorDaLaHora()
        {
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasRegistraLaEmpresaAsignada()
        {
            var kactus = Conectar();
            // AsignaEmpresa stores the company in this session's server instance, and
            // ActualizarSalidas writes it next to the program code, so both calls must go through
            // the same client.
            kactus.AsignaEmpresa(new object[] { "EMP1" });
            kactus.ActualizarSalidas("NOMINA");
            Assert.Equal(new object[] { "NOMINA|EMP1" }, Sql(kactus, "SELECT PROGRAMA, EMPRESA FROM SALIDAS WHERE PROGRAMA = 'NOMINA'"));
        }

        [Fact]
        public void BuscarPathProgramaArregloDaLasRutas()
        {
            var kactus = Conectar();
            Sql(kactus, "INSERT INTO PROGRAMAS VALUES ('P1', '/kactus/p1.exe')");
            object salida;
            // P1 has a route, so it gets that route plus " -x"; NADA has no row and gets an empty
            // string.
            kactus.BuscarPathProgramaArreglo(new object[] { "P1", "NADA" }, "-x", "A", "ana", out salida);
            Assert.Equal(new object[] { "/kactus/p1.exe -x", "" }, (object[])salida);
        }

        [Fact]
        public void GenerarRMTGuardaLosDatos()
        {
            var kactus = Conectar();
            int id = kactus.GenerarRMT(new object[] { "a", "b" });
            Assert.Equal(new object[] { "a|b" }, Sql(kactus, "SELECT DATOS FROM RMT WHERE ID = " + id));
            // ID is an INTEGER PRIMARY KEY, so the next insert gets the next rowid, which is id +
            // 1.
            Assert.Equal(id + 1, kactus.GenerarRMT(new object[] { "c" }));
        }

        [Fact]
        public void EjecutarSQLEjecutaYConsulta()
        {
            var kactus = Conectar();
            Sql(kactus, "CREATE TABLE CIUDADES (CODIGO, NOMBRE)");
            // An INSERT yields no columns, so the server answers with the affected-row count,
            // which is 2 here for two rows.
            Assert.Equal(new object[] { 2 }, Sql(kactus, "INSERT INTO CIUDADES VALUES (1, 'Bogota'), (2, 'Cali')"));
            Assert.Equal(new object[] { "1|Bogota", "2|Cali" }, Sql(kactus, "SELECT * FROM CIUDADES"));
            object salida;
            string error;
            // A failing statement does not throw here: EjecutarSQL returns 1 and puts the SQLite
            // message in error.
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "SELECT * FROM NINGUNA" }, out salida, out error));
            Assert.Contains("no such table", error);
        }

        [Fact]
        public void AS_GetRecordsDaLasFilas()
        {
            var kactus = Conectar();
            Sql(kactus, "CREATE TABLE REGISTROS (A, B)");
            Sql(kactus, "INSERT INTO REGISTROS VALUES (1, 'x'), (2, 'y'), (3, 'z')");
            int filas;
            object parametros = DBNull.Value, dueno = null;
            // A Count of -1 means no limit, and a null CommandText is expected to read the whole
            // table; the DBNull parameters come back as an empty string.
            Assert.Equal("1|x\n2|y\n3|z", kactus.AS_GetRecords("REGISTROS", -1, out filas, 0, null, ref parametros, ref dueno));
            Assert.Equal(3, filas);
            Assert.Equal("", parametros);
            // The query finds only 3|z, which fits within the limit of 1.
            Assert.Equal("3|z", kactus.AS_GetRecords("REGISTROS", 1, out filas, 0, "SELECT * FROM REGISTROS WHERE A > 2", ref parametros, ref dueno));
            // An empty CommandText reads the whole table, and a Count of 2 trims its three rows to
            // the first two.
            Assert.Equal("1|x\n2|y", kactus.AS_GetRecords("REGISTROS", 2, out filas, 0, "", ref parametros, ref dueno));
            Assert.Equal(2, filas);
        }

        [Fact]
        public void AS_ApplyUpdatesCuentaLasFilasFallidas()
        {
            var kactus = Conectar();
            Sql(kactus, "CREATE TABLE CAMBIOS (A PRIMARY KEY, B)");
            int errores;
            object dueno = null;
            // Each Delta line is inserted on its own, so only the third line, which repeats key 1,
            // breaks the primary key, and the first two rows stay.
            Assert.Contains("constraint", (string)kactus.AS_ApplyUpdates("CAMBIOS", "1|x\n2|y\n1|z", -1, out errores, ref dueno));
            Assert.Equal(1, errores);
            Assert.Equal(new object[] { "1|x", "2|y" }, Sql(kactus, "SELECT * FROM CAMBIOS"));
        }

        [Fact]
        public void AS_GetProviderNamesYAS_GetParamsDescribenLasTablas()
        {
            var kactus = Conectar();
            Sql(kactus, "CREATE TABLE PROVEEDOR (CODIGO, NOMBRE, CIUDAD)");
            // Provider names are the database's table names, one per line, and the params are the
            // table's column names joined by '|'.
            Assert.Contains("PROVEEDOR", ((string)kactus.AS_GetProviderNames()).Split('\n'));
            object dueno = null;
            Assert.Equal("CODIGO|NOMBRE|CIUDAD", kactus.AS_GetParams("PROVEEDOR", ref dueno));
        }

        [Fact]
        public void AS_RowRequestDaLaFila()
        {
            var kactus = Conectar();
            Sql(kactus, "CREATE TABLE FILAS (A, B)");
            Sql(kactus, "INSERT INTO FILAS VALUES (1, 'x'), (2, 'y')");
            object dueno = null;
            // The result is the row whose first field equals the Row text; when no row matches,
            // the result is null.
            Assert.Equal("2|y", kactus.AS_RowRequest("FILAS", "2", 0, ref dueno));
            Assert.Null(kactus.AS_RowRequest("FILAS", "3", 0, ref dueno));
        }

        [Fact]
        public void AS_DataRequestUneLosDatos()
        {
            Assert.Equal("a|b", Conectar().AS_DataRequest("X", new object[] { "a", "b" }));
        }

        [Fact]
        public void AS_ExecuteDaLasFilasAfectadas()
        {
            var kactus = Conectar();
            Sql(kactus, "CREATE TABLE EJECUTAR (A)");
            object parametros = null, dueno = null;
            // Params receives the statement's first result as text, which here is the affected-row
            // count of 2.
            kactus.AS_Execute("EJECUTAR", "INSERT INTO EJECUTAR VALUES (1), (2)", ref parametros, ref dueno);
            Assert.Equal("2", parametros);
        }

        [Fact]
        public void UnaFallaDelServidorLlegaComoCOMException()
        {
            object salida;
            // Conectar("") leaves the session without a login, so the server's fault text arrives
            // as the COMException message.
            Assert.Equal("La sesion no ha ingresado con ProgramLogin", Assert.Throws<COMException>(() => Conectar("").Generic(DBNull.Value, out salida)).Message);
            int filas;
            object parametros = DBNull.Value, dueno = null;
            // An SQLite error becomes a fault that carries the SQLite message, and that message
            // also arrives as a COMException.
            Assert.Equal("SQLite error\nno such table: NINGUNA", Assert.Throws<COMException>(() => Conectar().AS_GetRecords("NINGUNA", -1, out filas, 0, null, ref parametros, ref dueno)).Message);
        }

        [Fact]
        public void LosCambiosDeUnaSesionCaidaSeReintentan()
        {
            var kactus = Conectar();
            Sql(kactus, "CREATE TABLE REINTENTO (A, B)");
            // Aborting the host drops the client's session, but the static database keeps
            // REINTENTO and its rows across restarts.
            host.Abort();
            host = ServidorKactus.Iniciar(puerto);
            object salida;
            string error;
            // The new server session has no login, so a result of 0 means the test expects the
            // client to log in again and repeat the call.
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "INSERT INTO REINTENTO VALUES (1, 'x')" }, out salida, out error));
            host.Abort();
            host = ServidorKactus.Iniciar(puerto);
            int errores;
            object dueno = null;
            // With no failed lines the server returns null, which the test expects to arrive as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("REINTENTO", "2|y", 0, out errores, ref dueno));
            host.Abort();
            host = ServidorKactus.Iniciar(puerto);
            int filas;
            object parametros = DBNull.Value;
            // Both rows, each written after a different restart, are read back.
            Assert.Equal("1|x\n2|y", kactus.AS_GetRecords("REINTENTO", -1, out filas, 0, null, ref parametros, ref dueno));

            var rechazado = Conectar("");
            host.Abort();
            host = ServidorKactus.Iniciar(puerto);
            // The client whose login failed is expected, after the restart, to raise the error
            // from its repeated login as a COMException.
            Assert.Equal("Falta el usuario", Assert.Throws<COMException>(() => rechazado.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error)).Message);
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            var kactus = Conectar();
            kactus.Dispose();
            object salida;
            // After Dispose, any call is expected to fail with a COMException whose message names
            // ObjectDisposed.
            Assert.Contains("ObjectDisposed", Assert.Throws<COMException>(() => kactus.Generic(DBNull.Value, out salida)).Message);
        }
    }
}
