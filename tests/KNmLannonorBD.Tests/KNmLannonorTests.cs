using KNmLannonorBD;
using KNmLannonorServer;
using Midas;
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

// Each test hosts the stand-in server on its own free loopback port and calls KNmLannonor as its COM caller does.
public class KNmLannonorTests : IDisposable
{
    private readonly int port;
    private ServiceHost server;
    private readonly KNmLannonor lannonor = new KNmLannonor();
    private readonly IKNmLannonor com;
    private readonly IAppServer appServer;
    /// <summary>
    /// These hold the out values of the most recent call. Assertions read them after Login, Sql and
    /// the other calls.
    /// </summary>
    private object dataOUT;
    private string error;

    public KNmLannonorTests()
    {
        // Binding to port 0 lets the system choose a free port. The listener is stopped so the
        // server can bind that port next.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        server = KNmLannonorWCF.Start(port);
        com = lannonor;
        appServer = lannonor;
        com.Set_Appserver("localhost:" + port, "KNmLannonorWCF");
    }

    public void Dispose()
    {
        lannonor.Dispose();
        server.Abort();
    }

    private void Restart()
    {
        server.Abort();
        server = KNmLannonorWCF.Start(port);
    }

    private int Login(string user)
    {
        return com.ProgramLogin(new object[] { user }, out dataOUT, out error);
    }

    private object[] Sql(params object[] dataIN)
    {
        // Sql asserts a 0 return, so a refused statement fails the test here instead of returning
        // rows.
        Assert.Equal(0, com.EjecutarSQL(dataIN, out dataOUT, out error));
        return (object[])dataOUT;
    }

    [Fact]
    public void ProgramLogin_AcceptsAUserAndRefusesAnEmptyOne()
    {
        Assert.Equal(1, Login(""));
        Assert.Equal("Usuario requerido", error);

        Assert.Equal(0, Login("ana"));
        // A successful login returns { user, server time }.
        Assert.Equal("ana", ((object[])dataOUT)[0]);
        Assert.IsType<DateTime>(((object[])dataOUT)[1]);
    }

    [Fact]
    public void BuscarFechaServidor_GivesTheServersDate()
    {
        DateTime before = DateTime.Now;
        Assert.InRange(com.BuscarFechaServidor(), before.AddSeconds(-1), DateTime.Now.AddSeconds(1));
    }

    [Fact]
    public void EjecutarSQL_RunsStatementsWithParametersAndReportsRefusals()
    {
        Login("ana");
        Sql("create table t(a, b)");
        Sql("insert into t values (@p1, @p2)", 1, "uno");
        // SQLite gives integers back as long, so the inserted 1 comes back as 1L.
        Assert.Equal(new object[] { new object[] { 1L, "uno" } }, Sql("select a, b from t"));

        Assert.Equal(1, com.EjecutarSQL(new object[] { "selec 1" }, out dataOUT, out error));
        Assert.Contains("syntax error", error);
    }

    [Fact]
    public void Generic_ReturnsTheDataAndCarriesTheServersFault()
    {
        // Before login the server throws a fault saying no session is open. It reaches the COM
        // caller as a COMException carrying that text.
        COMException e = Assert.Throws<COMException>(() => com.Generic(new object[] { "a" }, out dataOUT));
        Assert.Contains("Sesión no iniciada", e.Message);

        Login("ana");
        Assert.Equal(2, com.Generic(new object[] { "a", 1 }, out dataOUT));
        Assert.Equal(new object[] { "a", 1 }, dataOUT);
        // A DBNull argument reaches the server as { "" }, a single element, so Generic returns 1.
        Assert.Equal(1, com.Generic(DBNull.Value, out dataOUT));
        Assert.Equal(new object[] { "" }, dataOUT);
    }

    [Fact]
    public void ActualizarSalidasAsignaEmpresaAndGenerarRMT_ReachTheServer()
    {
        Login("ana");
        com.ActualizarSalidas("NM001");
        com.AsignaEmpresa(new object[] { "E1", 2 });
        // GenerarRMT returns the rowid of its log row. It is the third insert into llamadas in a
        // fresh database, so the value is 3.
        Assert.Equal(3, com.GenerarRMT(new object[] { "R", 3 }));
        // Each logged call is stored as (user, operation, data), with array data joined by commas.
        Assert.Equal(new object[]
        {
            new object[] { "ana", "ActualizarSalidas", "NM001" },
            new object[] { "ana", "AsignaEmpresa", "E1,2" },
            new object[] { "ana", "GenerarRMT", "R,3" },
        }, Sql("select * from llamadas order by rowid"));
    }

    [Fact]
    public void BuscarPathProgramaArreglo_GivesEachProgramsPath()
    {
        Login("ana");
        com.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "-x", "A", "ana", out dataOUT);
        Assert.Equal(new object[] { "programs/NM001.exe -x", "programs/NM002.exe -x" }, dataOUT);
    }

    [Fact]
    public void ProviderCalls_PassRowsThroughIAppServer()
    {
        Login("ana");
        object owner = "dueño";
        object parameters = new object[0];
        appServer.AS_Execute("clientes", "create table clientes(id, nombre)", ref parameters, ref owner);
        int errors;
        object rows = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
        // With no failed rows the server returns null, which reaches the COM caller as
        // DBNull.Value.
        Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("clientes", rows, 0, out errors, ref owner));
        Assert.Equal(0, errors);
        // A one-value row cannot go into the two-column table, so the list of errors comes back
        // and errors is 1.
        Assert.IsType<object[]>(appServer.AS_ApplyUpdates("clientes", new object[] { new object[] { 3 } }, 0, out errors, ref owner));
        Assert.Equal(1, errors);

        // Provider names are the table names in sorted order, and they include the llamadas log
        // table.
        Assert.Equal("clientes,llamadas", appServer.AS_GetProviderNames());
        Assert.Equal(new object[] { "id", "nombre" }, appServer.AS_GetParams("clientes", ref owner));

        int recsOut;
        parameters = DBNull.Value;
        // A null CommandText reads the whole table. Count 1 stops after the first row, so only Ana
        // comes back.
        Assert.Equal(new object[] { new object[] { 1L, "Ana" } }, appServer.AS_GetRecords("clientes", 1, out recsOut, 0, null, ref parameters, ref owner));
        Assert.Equal(1, recsOut);

        parameters = new object[] { 1 };
        appServer.AS_Execute("clientes", "delete from clientes where id = @p1", ref parameters, ref owner);
        parameters = new object[] { 2 };
        // Count -1 reads every row. The delete left only Luis, so the query on id 2 finds him.
        Assert.Equal(new object[] { new object[] { "Luis" } }, appServer.AS_GetRecords("clientes", -1, out recsOut, 0, "select nombre from clientes where id = @p1", ref parameters, ref owner));

        Assert.Equal(new object[] { "a", new object[] { 1 } }, appServer.AS_DataRequest("clientes", new object[] { "a", new object[] { 1 } }));
        Assert.Equal(new object[] { "" }, appServer.AS_DataRequest("clientes", DBNull.Value));
        Assert.Equal(new object[] { 2, "Luis" }, appServer.AS_RowRequest("clientes", new object[] { 2, "Luis" }, 0, ref owner));
        // owner keeps its value across all the provider calls.
        Assert.Equal("dueño", owner);
    }

    [Fact]
    public void LostSession_LogsInAgainOrAsksForANewLogin()
    {
        Login("ana");

        // The restart drops the session, yet EjecutarSQL and, after the next restart,
        // AS_GetRecords still succeed without a new Login call.
        Restart();
        Assert.Equal(new object[] { new object[] { 7L } }, Sql("select 7"));

        Restart();
        int recsOut;
        object parameters = DBNull.Value, owner = null;
        Assert.Equal(new object[] { new object[] { 8L } }, appServer.AS_GetRecords("llamadas", -1, out recsOut, 0, "select 8", ref parameters, ref owner));

        Restart();
        // After the third restart the call fails with a COMException carrying the inactivity
        // message, which asks for a new login.
        COMException e = Assert.Throws<COMException>(() => com.Generic(new object[] { "a" }, out dataOUT));
        Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
    }

    [Fact]
    public void Dispose_ClosesTheChannel()
    {
        lannonor.Dispose();
        // After Dispose the channel is closed, and calls through it surface as a COMException.
        Assert.Throws<COMException>(() => com.BuscarFechaServidor());
    }
}
