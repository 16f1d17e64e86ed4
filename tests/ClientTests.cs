using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using DataGateway;
using Xunit;

// Each test hosts the stand-in application server on a free loopback port with a new database.
public class ClientTests : IDisposable {
    readonly string address, dbFile = Path.GetTempFileName();
    ServiceHost host;
    readonly DataGatewayClient client = new DataGatewayClient();

    public ClientTests() {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        address = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        host = AppServer.Service.Open(address, "DataGateway", dbFile);
        client.Set_Appserver(address, "DataGateway");
    }

    public void Dispose() {
        client.Dispose();
        host.Abort();
        File.Delete(dbFile);
    }

    int Login(string password, out object dataOut, out string error) {
        return client.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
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
}
