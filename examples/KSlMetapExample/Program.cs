// A caller's part: sign in, read the server's date, run one SQL statement, dispose.
// Arguments: host port user password sql [values...]
using System;
using System.Linq;
using KSlMetapBD;

namespace KSlMetapExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The using block disposes the client on every exit, including the early return after
            // a refused sign-in.
            using (var client = new KSlMetap())
            {
                client.Set_Appserver(args[0], args[1]);

                object dataOut;
                string error;
                // A result of 1 means the sign-in was refused, and error then holds the reason.
                if (client.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
                {
                    Console.WriteLine("Sign-in refused: " + error);
                    return 1;
                }
                Console.WriteLine("Server date: " + client.BuscarFechaServidor());

                // Skip(4) passes the SQL from args[4] first, then any later arguments as the
                // values bound to it.
                var retorno = client.EjecutarSQL(args.Skip(4).ToArray<object>(), out dataOut, out error);
                Console.WriteLine("Result: " + retorno);
                // The cells come back as one flat array, row after row.
                Console.WriteLine("Cells: " + string.Join(", ", (object[])dataOut));
                Console.WriteLine("Error: " + error);
                // The process exits with EjecutarSQL's return code.
                return retorno;
            }
        }
    }
}
