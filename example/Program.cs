// Calls the three jobs of ClSqlQuery as a user does: log a client in, list its orders, update one, list them again.
using System;
using System.Data;
using CynoNor;

string cnn = args.Length > 0 ? args[0] : "Server=127.0.0.1,1433;User ID=sa;Password=x;Encrypt=false";
string o = string.Empty; // an unused parameter
ClSqlQuery query = new ClSqlQuery();

Console.WriteLine("Empresa: " + query.getIsValid("sp_ValidaCliente", "login", "C001", "secreto", cnn));
Print(query.getResumenInfo("sp_ResumenPedidos", "@cve_cliente", "C001", o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, cnn));
Console.WriteLine("Actualizados: " + query.UpdateRegistro("sp_ActualizaPedido", "@folio", "P100", "@estatus", "Surtido",
    o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o,
    o, o, o, o, o, o, o, o, o, o, o, o, o, o, cnn));
// The list is fetched again so the status set by the update shows.
Print(query.getResumenInfo("sp_ResumenPedidos", "@cve_cliente", "C001", o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, o, cnn));

static void Print(DataTable dt)
{
    foreach (DataRow row in dt.Rows) Console.WriteLine(string.Join(" | ", row.ItemArray));
}
