using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using DataGateway;
using Xunit;

// Each test starts the stand-in application server on a free loopback port with a new database.
public class ClientTests : IDisposable {
    /// <summary>
    /// GetTempFileName creates an empty file. The server opens it as its SQLite database, so each
    /// test starts with no tables.
    /// </summary>
    readonly string address, dbFile = Path.GetTempFileName();
    Process server;
    readonly DataGatewayClient client = new DataGatewayClient();

    public ClientTests() {
        // Binding to port 0 lets the OS choose a free port. The listener is stopped before the
        // server starts, so the server can bind that same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        address = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        StartServer();
        // This runs after StartServer has returned, so the endpoint is already open when the
        // client is aimed at it.
        client.Set_Appserver(address, "DataGateway");
    }

    public void Dispose() {
        client.Dispose();
        StopServer();
        File.Delete(dbFile);
    }

    void StartServer() {
        server = Process.Start(new ProcessStartInfo("mono",
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe") + " " + address
            + " DataGateway " + dbFile) { UseShellExecute = false, RedirectStandardOutput = true });
        // Reads the "Listening on" line, which the server prints only after host.Open. This blocks
        // until the endpoint accepts connections.
        server.StandardOutput.ReadLine();
    }

    void StopServer() {
        // Kill is skipped if the process already exited. WaitForExit makes sure the old process is
        // gone before a following StartServer binds the same address.
        if (!server.HasExited) server.Kill();
        server.WaitForExit();
    }

    /// <summary>
    /// The user is always "ana". An empty password makes the server reject the login.
    /// </summary>
    int Login(string password, out object dataOut, out string error) {
        return client.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
    }

    /// <summary>
    /// The server sends tables as one XML string that includes the schema, so ReadXml rebuilds both
    /// the columns and the rows.
    /// </summary>
    static DataTable Table(object packet) {
        var table = new DataTable();
        table.ReadXml(new StringReader((string)packet));
        return table;
    }

    /// <summary>
    /// The SQL goes first and the values follow, bound in order. For example, Sql("... Id &gt; ?",
    /// 1) sends {"... Id &gt; ?", 1}. Asserting on an empty error makes a failed statement fail the
    /// test at this call.
    /// </summary>
    object[] Sql(string sql, params object[] values) {
        object rows;
        string error;
        client.EjecutarSQL(new object[] { sql }.Concat(values).ToArray(), out rows, out error);
        Assert.Equal("", error);
        return (object[])rows;
    }

    /// <summary>
    /// The login result is not checked here. Later tests depend on exactly two rows, (1, Analista)
    /// and (2, Gerente), and on Id being the first column.
    /// </summary>
    void LoginWithTable() {
        object dataOut;
        string error;
        Login("secreto", out dataOut, out error);
        Sql("CREATE TABLE Cargos (Id INTEGER PRIMARY KEY, Nombre TEXT)");
        Sql("INSERT INTO Cargos VALUES (?, ?), (?, ?)", 1, "Analista", 2, "Gerente");
    }

    [Fact]
    public void LogIn() {
        object dataOut;
        string error;
        Assert.Equal(1, Login("", out dataOut, out error));
        Assert.Equal("Usuario y clave son obligatorios", error);
        Assert.Equal(0, Login("secreto", out dataOut, out error));
        Assert.Equal(new object[] { "ana" }, (object[])dataOut);
    }

    [Fact]
    public void RunSql() {
        LoginWithTable();
        // SQLite returns INTEGER values as long, hence 2L. Only Id 2 satisfies Id > 1.
        Assert.Equal(new object[] { new object[] { 2L, "Gerente" } },
            Sql("SELECT Id, Nombre FROM Cargos WHERE Id > ?", 1));
        object rows;
        string error;
        // A syntax error does not throw. The count is 0 and the SQLite message comes back in
        // error.
        Assert.Equal(0, client.EjecutarSQL(new object[] { "SELEC 1" }, out rows, out error));
        Assert.Contains("syntax error", error);
    }

    [Fact]
    public void ProviderNamesParamsAndRecords() {
        LoginWithTable();
        Assert.Equal("Cargos", Table(client.AS_GetProviderNames()).Rows[0][0]);
        object owner = null;
        var columns = Table(client.AS_GetParams("Cargos", ref owner));
        // Column names are listed in table order.
        Assert.Equal(new[] { "Id", "Nombre" }, columns.Rows.Cast<DataRow>().Select(r => r[0]));

        int recsOut;
        // With null CommandText and DBNull Params the whole table is read. Count 1 trims it to the
        // first row, and the test expects Params to come back as "".
        object parameters = DBNull.Value;
        var records = Table(client.AS_GetRecords("Cargos", 1, out recsOut, 0, null, ref parameters, ref owner));
        Assert.Equal(1, recsOut);
        Assert.Equal("Analista", records.Rows.Cast<DataRow>().Single()["Nombre"]);
        Assert.Equal("", parameters);

        parameters = new object[] { 1, "Gerente" };
        // Count -1 keeps every row, because the server trims only when Count >= 0. Id > 1 and
        // Nombre = 'Gerente' both match only row 2, so RecsOut is 1.
        records = Table(client.AS_GetRecords("Cargos", -1, out recsOut, 0,
            "SELECT Nombre FROM Cargos WHERE Id > ? OR Nombre = ?", ref parameters, ref owner));
        Assert.Equal(1, recsOut);
        Assert.Equal("Gerente", records.Rows[0][0]);
    }

    [Fact]
    public void ApplyUpdates() {
        LoginWithTable();
        var delta = new DataTable("Cargos");
        delta.Columns.Add("Id", typeof(int));
        delta.Columns.Add("Nombre");
        // Ids 3 and 4 are new, so both inserts succeed. MaxErrors -1 sets no limit on errors.
        delta.Rows.Add(3, "Auxiliar");
        delta.Rows.Add(4, "Tecnico");
        var packet = new StringWriter();
        delta.WriteXml(packet, XmlWriteMode.WriteSchema);
        int errors;
        object owner = null;
        // The server returns null when there are no errors. The test expects the client to hand
        // that back as DBNull.
        Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Cargos", packet.ToString(), -1, out errors, ref owner));
        Assert.Equal(0, errors);
        Assert.Equal(4, Sql("SELECT * FROM Cargos").Length);

        // Id 5 is new but Id 4 already exists. The first insert succeeds and the second hits
        // UNIQUE, so there are 4 + 1 = 5 rows and one error.
        delta.Rows[0][0] = 5;
        packet = new StringWriter();
        delta.WriteXml(packet, XmlWriteMode.WriteSchema);
        Assert.Contains("UNIQUE", (string)client.AS_ApplyUpdates("Cargos", packet.ToString(), -1, out errors, ref owner));
        Assert.Equal(1, errors);
        Assert.Equal(5, Sql("SELECT * FROM Cargos").Length);
    }

    [Fact]
    public void RowAndDataRequestAndExecute() {
        LoginWithTable();
        object owner = null;
        // Both requests look up the value in the first column, Id.
        Assert.Equal("Gerente", Table(client.AS_RowRequest("Cargos", 2, 0, ref owner)).Rows[0]["Nombre"]);
        Assert.Equal("Analista", Table(client.AS_DataRequest("Cargos", new object[] { 1 })).Rows[0]["Nombre"]);
        Assert.Empty(Table(client.AS_DataRequest("Cargos", DBNull.Value)).Rows);

        // A single scalar is passed as Params. Deleting Id 2 leaves one row.
        object parameters = 2;
        client.AS_Execute("Cargos", "DELETE FROM Cargos WHERE Id = ?", ref parameters, ref owner);
        Assert.Single(Sql("SELECT * FROM Cargos"));
    }

    [Fact]
    public void SessionMembers() {
        LoginWithTable();
        // Client and server run on the same machine, so one minute either side is enough.
        Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        client.AsignaEmpresa(new object[] { "EMP01" });
        object dataOut;
        Assert.Equal(2, client.Generic(new object[] { "a", "b" }, out dataOut));
        Assert.Equal(new object[] { "ana", "EMP01", "a", "b" }, (object[])dataOut);
        // DBNull input is expected to count as one item and come through as "".
        Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "ana", "EMP01", "" }, (object[])dataOut);

        client.ActualizarSalidas("NM001");
        Assert.Equal(new object[] { "ana", "NM001" }, Sql("SELECT Usuario, Programa FROM Salidas")[0]);
        // Each path is pStParams, then "/", then the code.
        client.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "/kactus", "A", "ana", out dataOut);
        Assert.Equal(new object[] { "/kactus/NM001", "/kactus/NM002" }, (object[])dataOut);
        Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
    }

    [Fact]
    public void CallBeforeLoginReportsTheServersMessage() {
        // The server raises a FaultException before login. The test expects it as a COMException
        // with the same message.
        var ex = Assert.Throws<COMException>(() => client.GenerarRMT(new object[] { 1 }));
        Assert.Equal("La sesion no ha iniciado: llame ProgramLogin", ex.Message);
    }

    [Fact]
    public void ReconnectRepeatsTheLogin() {
        LoginWithTable();
        // After a restart the server has no session, but the database file remains. These calls
        // succeed only if the client reconnects and logs in again.
        StopServer();
        StartServer();
        Assert.Equal(2, Sql("SELECT * FROM Cargos").Length);

        StopServer();
        StartServer();
        int recsOut;
        object parameters = DBNull.Value, owner = null;
        client.AS_GetRecords("Cargos", -1, out recsOut, 0, "", ref parameters, ref owner);
        Assert.Equal(2, recsOut);

        // After the third restart no retry is expected. Both calls should fail, Generic with an
        // inactivity message.
        StopServer();
        StartServer();
        object dataOut;
        Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(
            () => client.Generic(DBNull.Value, out dataOut)).Message);
        parameters = null;
        Assert.Throws<COMException>(() => client.AS_Execute("Cargos", "DELETE FROM Cargos", ref parameters, ref owner));

        string error;
        // Re-pointing the client and logging in with an empty password fails. After the restart,
        // the repeated login fails the same way and its message is raised.
        client.Set_Appserver(address, "DataGateway");
        Login("", out dataOut, out error);
        StopServer();
        StartServer();
        Assert.Equal("Usuario y clave son obligatorios", Assert.Throws<COMException>(
            () => Sql("SELECT * FROM Cargos")).Message);
    }

    [Fact]
    public void LoginAfterTheServerWentAwayReturnsZero() {
        object dataOut;
        string error;
        Login("secreto", out dataOut, out error);
        StopServer();
        // With the server gone, the login returns 0 rather than 1, fills error and sets dataOut to
        // 0.
        Assert.Equal(0, Login("secreto", out dataOut, out error));
        Assert.NotEmpty(error);
        Assert.Equal(0, dataOut);
    }

    [Fact]
    public void DisposeClosesTheChannel() {
        LoginWithTable();
        client.Dispose();
        // After Dispose a call fails with a message naming ObjectDisposedException.
        Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);

        // Set_Appserver makes the client usable again. With the server stopped the call fails, and
        // the class's own Dispose later disposes the client a second time.
        client.Set_Appserver(address, "DataGateway");
        StopServer();
        Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        client.Dispose();
    }
}
