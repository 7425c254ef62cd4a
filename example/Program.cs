// The desktop client's part: connect, log in, and call the application server through AppServerClient.
// Arguments: address alternate-address user password
using System;
using AppServerBridge;

// The client holds the connection; every call below goes through this one instance, and the
// finally block disposes it.
var cliente = new AppServerClient();
try
{
    cliente.Set_Appserver(args[0], args[1]);
    // The user and password go as an object array. 0 means accepted and the data comes back as an
    // object array; any other value comes with the error text.
    int login = cliente.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error);
    Console.WriteLine(login == 0 ? "ProgramLogin: " + string.Join(",", (object[])datos) : "ProgramLogin refused: " + error);
    if (login != 0) return;

    Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());

    Midas.IAppServer appServer = cliente;
    // The tests expect a scalar Params of 5 to be sent as the one-element array {5}, so recsOut
    // reads 1.
    object parametros = 5, ownerData = null;
    object registros = appServer.AS_GetRecords("Clientes", -1, out int recsOut, 0, "select * from clientes", ref parametros, ref ownerData);
    Console.WriteLine("AS_GetRecords: " + string.Join(",", (object[])registros) + " (" + recsOut + " records)");

    int sql = cliente.EjecutarSQL(new object[] { "update clientes set activo = 1" }, out object salida, out string sqlError);
    Console.WriteLine("EjecutarSQL: " + sql + " " + string.Join(",", (object[])salida) + sqlError);
}
catch (Exception e)
{
    // The tests expect server faults to arrive here as COMException, carrying the server's own
    // message.
    Console.WriteLine(e.GetType().Name + ": " + e.Message);
}
finally
{
    // This also runs after the early return for a refused login, so the channel is always let go.
    cliente.Dispose();
}
