using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using CynoNor;
using Xunit;

// The three jobs of ClSqlQuery against the stand-in SQL Server, loaded with the example's database.
// The pool holds one connection, so a call that leaves its connection open makes the next one time out.
public class ClSqlQueryTests
{
    /// <summary>
    /// The listener is started on port 0 so the system picks a free port, which is read back into
    /// the connection string; Connect Timeout=2 makes a leaked connection fail the next call within
    /// about two seconds.
    /// </summary>
    static readonly string Cnn = "Server=127.0.0.1," +
        ((IPEndPoint)SqlServerStandIn.Start(Path.Combine(AppContext.BaseDirectory, "pedidos.sql"), 0).LocalEndpoint).Port +
        ";User ID=sa;Password=x;Encrypt=false;Max Pool Size=1;Connect Timeout=2";
    const string o = "";
    readonly ClSqlQuery query = new ClSqlQuery();

    /// <summary>
    /// Both helpers pass an empty string in every unused parameter slot, so only the procedure, the
    /// one or two name/value pairs and the connection string change between calls.
    /// </summary>
    DataTable Resumen(string sp, string cliente) => query.getResumenInfo(sp, "@cve_cliente", cliente,
        o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, Cnn);

    string Actualiza(string sp, string folio, string estatus) => query.UpdateRegistro(sp, "@folio", folio, "@estatus", estatus,
        o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o,
        o, o, o, o, o, o, o, o, o, o, o, o, o, o, Cnn);

    [Fact]
    public void GetIsValidReturnsTheCompanyOnlyForTheRightPassword()
    {
        Assert.Equal("EMP01", query.getIsValid("sp_ValidaCliente", "login", "C001", "secreto", Cnn));
        Assert.Equal("", query.getIsValid("sp_ValidaCliente", "login", "C001", "otra", Cnn));
    }

    [Fact]
    public void GetResumenInfoReturnsTheClientsOrders()
    {
        DataTable dt = Resumen("sp_ResumenPedidos", "C001");
        Assert.Equal(new[] { "P100", "P101" }, new[] { dt.Rows[0]["Folio"], dt.Rows[1]["Folio"] });
        Assert.Equal(2, dt.Rows.Count);
        // Total comes back as text, not a number, because the server describes every column as
        // NVARCHAR.
        Assert.Equal("1250.5", dt.Rows[0]["Total"]);
    }

    [Fact]
    public void UpdateRegistroReturnsTheFirstCellAndChangesTheOrder()
    {
        Assert.Equal("1", Actualiza("sp_ActualizaPedido", "P200", "Entregado"));
        Assert.Equal("Entregado", Resumen("sp_ResumenPedidos", "C002").Rows[0]["Estatus"]);
    }

    [Fact]
    public void AnUnknownProcedureComesBackAsEachJobsErrorAndFreesTheConnection()
    {
        // Only getIsValid lets the SqlException escape; the next call succeeding shows the failed
        // call released the single pooled connection.
        Assert.Throws<SqlException>(() => query.getIsValid("sp_NoExiste", "login", "C001", "secreto", Cnn));
        Assert.Equal("EMP01", query.getIsValid("sp_ValidaCliente", "login", "C001", "secreto", Cnn));
        DataTable dt = Resumen("sp_NoExiste", "C001");
        // getResumenInfo reports the same failure as a one-row table with err and descErr columns
        // instead of throwing.
        Assert.Equal("error: Could not find stored procedure 'sp_NoExiste'.", dt.Rows[0]["err"]);
        Assert.Equal("error 202002: Could not find stored procedure 'sp_NoExiste'.", dt.Rows[0]["descErr"]);
        // UpdateRegistro reports it as a returned string, and the following successful update
        // again shows the connection was freed.
        Assert.Equal("Error. Al actualizar registro. Could not find stored procedure 'sp_NoExiste'.",
            Actualiza("sp_NoExiste", "P100", "Surtido"));
        Assert.Equal("1", Actualiza("sp_ActualizaPedido", "P101", "Surtido"));
    }
}
