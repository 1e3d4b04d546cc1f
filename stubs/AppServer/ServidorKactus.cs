// Stand-in for the Kactus application server: hosts IKNmPgnmgWCF over net.tcp on one in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPgnmgBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    //Mono's WCF only hands the FaultException's message to the client with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKactus : IKNmPgnmgWCF
    {
        private static readonly SqliteConnection bd = CrearBaseDatos();
        private string usuario;
        private object empresa;

        public static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            Console.WriteLine(Iniciar(puerto).Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Iniciar(int puerto)
        {
            var host = new ServiceHost(typeof(ServidorKactus));
            host.AddServiceEndpoint(typeof(IKNmPgnmgWCF), new NetTcpBinding(SecurityMode.Transport),
                "net.tcp://localhost:" + puerto + "/IKNmPgnmgWCF");
            host.Open();
            return host;
        }

        private static SqliteConnection CrearBaseDatos()
        {
            var conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            using (var cmd = new SqliteCommand("CREATE TABLE PROGRAMAS (CODIGO, RUTA); CREATE TABLE SALIDAS (PROGRAMA, EMPRESA, FECHA);"
                + " CREATE TABLE RMT (ID INTEGER PRIMARY KEY, DATOS)", conexion))
                cmd.ExecuteNonQuery();
            return conexion;
        }

        //Filas de una consulta, campos unidos por '|'; de otra sentencia, las filas afectadas.
        private static object[] Sql(string sql, params object[] valores)
        {
            lock (bd)
            {
                try
                {
                    using (var cmd = new SqliteCommand(sql, bd))
                    {
                        for (int i = 0; i < valores.Length; i++)
                            cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                        using (var lector = cmd.ExecuteReader())
                        {
                            var filas = new List<object>();
                            while (lector.Read())
                            {
                                var campos = new object[lector.FieldCount];
                                lector.GetValues(campos);
                                filas.Add(string.Join("|", campos));
                            }
                            return lector.FieldCount == 0 ? new object[] { lector.RecordsAffected } : filas.ToArray();
                        }
                    }
                }
                catch (SqliteException e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        private void Validar()
        {
            if (usuario == null)
                throw new FaultException("La sesion no ha ingresado con ProgramLogin");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Validar();
            var errores = new List<string>();
            foreach (string linea in ((string)Delta).Split('\n'))
            {
                var campos = linea.Split('|');
                try
                {
                    Sql("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", campos.Select((c, i) => "@p" + i)) + ")", campos);
                }
                catch (FaultException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Validar();
            var filas = Sql(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText);
            if (Count >= 0 && filas.Length > Count)
                Array.Resize(ref filas, Count);
            RecsOut = filas.Length;
            return string.Join("\n", filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Validar();
            return string.Join("|", Data);
        }

        public object AS_GetProviderNames()
        {
            Validar();
            return string.Join("\n", Sql("SELECT name FROM sqlite_master WHERE type = 'table'"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Validar();
            return string.Join("|", Sql("SELECT name FROM pragma_table_info(@p0)", ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Validar();
            return Sql("SELECT * FROM " + ProviderName).FirstOrDefault(f => ((string)f).Split('|')[0] == Row.ToString());
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Validar();
            Params = Sql(CommandText)[0].ToString();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            string nombre = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(nombre))
            {
                pStError = "Falta el usuario";
                return 1;
            }
            usuario = nombre;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Validar();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Validar();
            Sql("INSERT INTO SALIDAS VALUES (@p0, @p1, @p2)", pStCodProg, empresa, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                var ruta = (string)Sql("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = @p0", pArrPrograma[i]).FirstOrDefault();
                pDataOUT[i] = ruta == null ? "" : string.IsNullOrEmpty(pStParams) ? ruta : ruta + " " + pStParams;
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Validar();
            return Convert.ToInt32(Sql("INSERT INTO RMT (DATOS) VALUES (@p0); SELECT last_insert_rowid()", string.Join("|", pDataIN))[0]);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Validar();
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Validar();
            pStError = "";
            pDataOUT = null;
            try
            {
                pDataOUT = Sql((string)pDataIN[0]);
                return 0;
            }
            catch (FaultException e)
            {
                pStError = e.Message;
                return 1;
            }
        }
    }
}
