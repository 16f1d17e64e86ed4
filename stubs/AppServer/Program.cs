// Stand-in for the application server, which is not to be had here and is not rebuilt: a console
// program that hosts the service contract over net.tcp, one instance per session, and answers from
// a SQLite file. Run it as: AppServer.exe ADDRESS SERVICE DBFILE
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using DataGateway.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer {
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession,
        IncludeExceptionDetailInFaults = true)]
    public class Service : IDataGatewayService {
        static string connection;
        string user, company;

        static void Main(string[] args) {
            connection = "Data Source=" + args[2];
            var host = new ServiceHost(typeof(Service));
            var endpoint = host.AddServiceEndpoint(typeof(IDataGatewayService),
                new NetTcpBinding(SecurityMode.None), "net.tcp://" + args[0] + "/" + args[1]);
            host.Open();
            Console.WriteLine("Listening on " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }

        // Runs sql with the values bound in order; count is the rows read, or else changed.
        static DataTable Run(string sql, IEnumerable<object> values, out int count) {
            using (var db = new SqliteConnection(connection)) {
                db.Open();
                var command = db.CreateCommand();
                command.CommandText = sql;
                foreach (var value in values) command.Parameters.Add(new SqliteParameter { Value = value });
                var table = new DataTable("Rows");
                using (var reader = command.ExecuteReader()) {
                    for (int i = 0; i < reader.FieldCount; i++) table.Columns.Add(reader.GetName(i), typeof(object));
                    while (reader.Read()) {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        table.Rows.Add(row);
                    }
                    count = reader.FieldCount > 0 ? table.Rows.Count : reader.RecordsAffected;
                }
                return table;
            }
        }

        static DataTable Run(string sql, params object[] values) {
            int count;
            return Run(sql, values, out count);
        }

        static string Quote(string name) {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        // A result that carries rows, and the Delta of AS_ApplyUpdates: the table written as XML with
        // its schema. Mono's serializer takes no object[] in an object-typed part.
        static string Packet(DataTable table) {
            var writer = new StringWriter();
            table.WriteXml(writer, XmlWriteMode.WriteSchema);
            return writer.ToString();
        }

        static object[] Rows(DataTable table) {
            return table.Rows.Cast<DataRow>()
                .Select(row => (object)row.ItemArray.Select(v => v is DBNull ? null : v).ToArray())
                .ToArray();
        }

        void LoggedIn() {
            if (user == null) throw new FaultException("La sesion no ha iniciado: llame ProgramLogin");
        }

        string ByFirstColumn(string provider, object key) {
            LoggedIn();
            var first = (string)Run("SELECT name FROM pragma_table_info(?) WHERE cid = 0", provider).Rows[0][0];
            return Packet(Run("SELECT * FROM " + Quote(provider) + " WHERE " + Quote(first) + " = ?", key));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors,
            out int ErrorCount, ref object OwnerData) {
            LoggedIn();
            var errors = new List<string>();
            var delta = new DataTable();
            delta.ReadXml(new StringReader((string)Delta));
            foreach (var row in delta.Rows.Cast<DataRow>().Select(r => r.ItemArray)) {
                if (MaxErrors >= 0 && errors.Count > MaxErrors) break;
                try {
                    Run("INSERT INTO " + Quote(ProviderName) + " VALUES ("
                        + string.Join(", ", row.Select(v => "?")) + ")", row);
                } catch (SqliteException ex) {
                    errors.Add(ex.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
            string CommandText, ref object[] Params, ref object OwnerData) {
            LoggedIn();
            var table = Run(CommandText == "" ? "SELECT * FROM " + Quote(ProviderName) : CommandText, Params);
            while (Count >= 0 && table.Rows.Count > Count) table.Rows.RemoveAt(Count);
            RecsOut = table.Rows.Count;
            return Packet(table);
        }

        public object AS_DataRequest(string ProviderName, object[] Data) {
            return ByFirstColumn(ProviderName, Data[0]);
        }

        public object AS_GetProviderNames() {
            LoggedIn();
            return Packet(Run("SELECT name FROM sqlite_master WHERE type = 'table'"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            LoggedIn();
            return Packet(Run("SELECT name FROM pragma_table_info(?)", ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            return ByFirstColumn(ProviderName, Row);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            LoggedIn();
            Run(CommandText, Params);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            string login = Convert.ToString(pDataIN.ElementAtOrDefault(0));
            string password = Convert.ToString(pDataIN.ElementAtOrDefault(1));
            if (login == "" || password == "") {
                pDataOUT = new object[0];
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            user = login;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT) {
            LoggedIn();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor() {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg) {
            LoggedIn();
            Run("CREATE TABLE IF NOT EXISTS Salidas (Usuario, Programa, Fecha)");
            Run("INSERT INTO Salidas VALUES (?, ?, ?)", user, pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams,
            string pStTipUsua, string pStCodUsua, out object[] pDataOUT) {
            LoggedIn();
            pDataOUT = pArrPrograma.Select(code => (object)(pStParams + "/" + code)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN) {
            LoggedIn();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN) {
            LoggedIn();
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            LoggedIn();
            pStError = "";
            try {
                int count;
                pDataOUT = Rows(Run((string)pDataIN[0], pDataIN.Skip(1), out count));
                return count;
            } catch (SqliteException ex) {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 0;
            }
        }
    }
}
