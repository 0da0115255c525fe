using System;
using AppServerBridge;

namespace ComClient
{
    /// <summary>
    /// Plays the desktop client: creates the COM class directly, as COM would, logs in and runs one
    /// SQL statement. Usage: mono ComClient.exe HOST:PORT SERVICE USER PASSWORD "SQL" [PARAM ...]
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            ComAppServerBridge bridge = new ComAppServerBridge();
            bridge.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            int code = bridge.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + code + " " + Show(dataOut) + " " + error);

            object[] sql = new object[args.Length - 4];
            Array.Copy(args, 4, sql, 0, sql.Length);
            code = bridge.EjecutarSQL(sql, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: " + code + " " + error);
            foreach (object row in (object[])dataOut)
                Console.WriteLine("  " + Show(row));

            Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor());
            bridge.Dispose();
        }

        static string Show(object value)
        {
            object[] items = value as object[];
            return items == null ? Convert.ToString(value) : "{" + string.Join(", ", items) + "}";
        }
    }
}
