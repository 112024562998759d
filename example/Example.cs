// Does the COM client's part: creates KNmRcefaBD.KNmRcefa and calls it through IAppServerGateway
// and Midas.IAppServer. Usage: Example.exe HOST PORT USER PASSWORD
using System;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// Show turns a reply into one line of text. Each object[] is printed as "{ a, b }", with its items
/// passed back through Show, so nested arrays print nested braces. Any other value goes through
/// Convert.ToString.
/// </summary>
class Example
{
    static string Show(object value)
    {
        object[] items = value as object[];
        return items == null ? Convert.ToString(value) : "{ " + string.Join(", ", items.Select(Show)) + " }";
    }

    static void Main(string[] args)
    {
        // The same KNmRcefa object is used through both interfaces, so the login made through
        // gateway also serves the calls made through provider.
        KNmRcefaBD.KNmRcefa server = new KNmRcefaBD.KNmRcefa();
        IAppServerGateway gateway = server;
        Midas.IAppServer provider = server;
        try
        {
            gateway.Set_Appserver(args[0], args[1]);
            object data;
            string error;
            int result = gateway.ProgramLogin(new object[] { args[2], args[3] }, out data, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + Show(data) + " '" + error + "'");
            // A nonzero result means the login was refused. The provider calls are then skipped,
            // and the finally block still disposes the server.
            if (result != 0) return;

            int errors, records;
            // The tests expect a DBNull.Value in parameters to reach the host as an empty string
            // and to come back as "".
            object owner = null, parameters = DBNull.Value;
            object applied = provider.AS_ApplyUpdates("customers", new object[] { "Ana;Bogota", "Luis;Cali" }, 0, out errors, ref owner);
            Console.WriteLine("AS_ApplyUpdates: " + (applied is DBNull ? "DBNull" : Show(applied)) + ", " + errors + " errors");
            // A Count of -1 is not above zero, so AppServerService returns every stored row.
            object rows = provider.AS_GetRecords("customers", -1, out records, 0, null, ref parameters, ref owner);
            Console.WriteLine("AS_GetRecords: " + records + " rows " + Show(rows));
            Console.WriteLine("AS_GetProviderNames: " + Show(provider.AS_GetProviderNames()));
            Console.WriteLine("BuscarFechaServidor: " + gateway.BuscarFechaServidor());
        }
        catch (COMException ex)
        {
            // Faults raised on the server also surface here as COMException, carrying the server's
            // text as the message.
            Console.WriteLine("COMException: " + ex.Message);
        }
        finally
        {
            server.Dispose();
        }
    }
}
