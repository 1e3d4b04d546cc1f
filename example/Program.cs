/*
 * Runs one client session against the application server. It points KNmPgnmg at the host and port
 * given as arguments, or localhost and 8523 when they are missing. It then logs in, reads the
 * server date, runs a few SQL statements through EjecutarSQL and reads the CIUDADES rows with
 * AS_GetRecords before disposing the client.
 */
using System;
using KNmPgnmgBD;

namespace Example
{
    //Hace la parte del cliente COM (Delphi): ingresa al servidor de aplicaciones, consulta y cierra.
    public static class Program
    {
        public static void Main(string[] args)
        {
            var kactus = new KNmPgnmg();
            kactus.Set_Appserver(args.Length > 0 ? args[0] : "localhost", args.Length > 1 ? args[1] : "8523");
            object salida;
            string error;
            Console.WriteLine("ProgramLogin: " + kactus.ProgramLogin(new object[] { "usuario", "clave" }, out salida, out error) + " " + error);
            Console.WriteLine("BuscarFechaServidor: " + kactus.BuscarFechaServidor());
            // The server keeps one database for as long as it runs, so IF NOT EXISTS lets a second
            // run reuse the table instead of failing on CREATE.
            foreach (var sql in new[] { "CREATE TABLE IF NOT EXISTS CIUDADES (CODIGO, NOMBRE)", "INSERT INTO CIUDADES VALUES (1, 'Bogota')",
                "INSERT INTO CIUDADES VALUES (2, 'Cali')", "SELECT * FROM CIUDADES" })
            {
                kactus.EjecutarSQL(new object[] { sql }, out salida, out error);
                Console.WriteLine(sql + ": " + string.Join(", ", (object[])salida) + error);
            }
            int filas;
            object parametros = DBNull.Value, dueno = null;
            // A Count of -1 means no row limit, because the server trims only when Count is zero
            // or more.
            object registros = kactus.AS_GetRecords("CIUDADES", -1, out filas, 0, null, ref parametros, ref dueno);
            Console.WriteLine("AS_GetRecords (" + filas + " filas):\n" + registros);
            kactus.Dispose();
        }
    }
}
