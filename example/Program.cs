// Does a caller's part: Example.exe ADDRESS SERVICE USER PASSWORD "SQL"
using System;
using DataGateway;

class Program {
    static int Main(string[] args) {
        using (var client = new DataGatewayClient()) {
            client.Set_Appserver(args[0], args[1]);
            object login;
            string error;
            // A result of 1 means the login failed, and error then holds the server's message.
            if (client.ProgramLogin(new object[] { args[2], args[3] }, out login, out error) == 1) {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine(client.BuscarFechaServidor());
            object rows;
            int result = client.EjecutarSQL(new object[] { args[4] }, out rows, out error);
            // An empty error means the SQL ran. Then result is the row count and rows holds one
            // array per row.
            Console.WriteLine(error != "" ? error : result + " row(s)");
            foreach (object[] row in (object[])rows) Console.WriteLine(string.Join(" | ", row));
            return 0;
        }
    }
}
