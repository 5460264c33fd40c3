// Stand-in SQL Server, for PelvoNia.EntityFramework's tests and tries on this machine only: SQL Server can't run
// here. It speaks as much TDS 7.4 to the real Microsoft.Data.SqlClient as the table store needs (PRELOGIN without
// encryption, LOGIN7, MARS session framing, SQL batches, sp_executesql calls, results and errors) and hands every
// statement, rewritten by Translator into MariaDB's dialect, to a real MariaDB server through MySqlConnector.
// The login's user and password are MariaDB's; the login's database is created in MariaDB when missing.
// Start: dotnet SqlServer.dll PORT "Server=127.0.0.1;Port=3307"   (SQLSERVER_STUB_LOG=1 prints each statement)
using System.Net;
using System.Net.Sockets;
using PelvoNia.Stubs.SqlServer;

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine($"stand-in SQL Server on 127.0.0.1:{args[0]}, MariaDB at {args[1]}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsConnection(client, args[1]).Run());
}
