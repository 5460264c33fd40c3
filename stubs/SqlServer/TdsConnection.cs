// Part of the stand-in SQL Server (see Program.cs): one client connection. It reads TDS messages, plain or inside
// MARS (SMP) sessions, runs them on one MariaDB connection and answers with TDS tokens.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

namespace PelvoNia.Stubs.SqlServer;

/// <summary>
/// Serves one client over a single MariaDB connection and answers only the TDS message types it
/// handles. Unlike SQL Server, it offers no encryption, reports fixed server, version and collation
/// values, and runs no stored procedure other than sp_executesql.
/// </summary>
public sealed class TdsConnection
{
    private const byte Reply = 0x04, SmpId = 0x53, Syn = 0x01, Ack = 0x02, Fin = 0x04, Data = 0x08;
    private const int Window = 4;
    private static readonly bool Log = Environment.GetEnvironmentVariable("SQLSERVER_STUB_LOG") == "1";

    private sealed class Session
    {
        public readonly List<byte> Inbound = new();
        public uint Received, Sent, PeerWindow = Window;
        public byte PacketId;
    }

    private readonly TcpClient Client;
    private readonly NetworkStream Stream;
    private readonly string MariaDb;
    private readonly Dictionary<int, Session> Sessions = new() { [-1] = new Session() };
    private MySqlConnection Db;
    private string Database;
    private int PacketSize = 4096;

    public TdsConnection(TcpClient client, string mariaDb)
    {
        Client = client;
        Stream = client.GetStream();
        MariaDb = mariaDb;
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (sid, type, status, payload) = NextMessage();
                // RESETCONNECTION (a pooled connection taken again) puts the session back on the login database.
                if ((status & 0x18) != 0 && !string.IsNullOrEmpty(Database)) Db.ChangeDatabase(Database);
                Handle(sid, type, payload);
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            Db?.Dispose();
            Client.Dispose();
        }
    }

    private void Handle(int sid, byte type, byte[] payload)
    {
        switch (type)
        {
            case 0x12: Send(sid, PreLoginReply(payload)); break;
            case 0x10: Send(sid, Login(payload)); break;
            case 0x01: Send(sid, Batch(payload)); break;
            case 0x03:
                try { Send(sid, Rpc(payload)); }
                catch (NotSupportedException e) { Send(sid, Error(new Tokens(), e.Message, 0xFE)); }
                break;
            // Attention gets an immediate DONE with the attention flag and nothing is cancelled,
            // because each request finishes before the next message is read; SQL Server stops the
            // running request instead.
            case 0x06: Send(sid, Done(0xFD, 0x20, 0)); break;
            default: Send(sid, Error(new Tokens(), $"TDS message type 0x{type:X2} is not supported by the stand-in", 0xFD)); break;
        }
    }

    // ---- transport: TDS packets, plain or inside SMP sessions ----

    private byte[] ReadExact(int count)
    {
        var buffer = new byte[count];
        Stream.ReadExactly(buffer);
        return buffer;
    }

    /// <summary>Returns the next whole TDS message of any session, reading from the socket as needed.</summary>
    private (int, byte, byte, byte[]) NextMessage()
    {
        while (true)
        {
            foreach (var (sid, session) in Sessions)
            {
                var status = session.Inbound.Count > 1 ? session.Inbound[1] : (byte)0;
                if (TryTakeMessage(session.Inbound, out var type, out var payload)) return (sid, type, status, payload);
            }
            ReadFrame();
        }
    }

    private static bool TryTakeMessage(List<byte> inbound, out byte type, out byte[] payload)
    {
        type = 0;
        payload = null;
        var offset = 0;
        var body = new List<byte>();
        while (offset + 8 <= inbound.Count)
        {
            var length = (inbound[offset + 2] << 8) | inbound[offset + 3];
            if (offset + length > inbound.Count) return false;
            type = inbound[offset];
            body.AddRange(inbound.GetRange(offset + 8, length - 8));
            var last = (inbound[offset + 1] & 0x01) != 0;
            offset += length;
            if (last)
            {
                inbound.RemoveRange(0, offset);
                payload = body.ToArray();
                return true;
            }
        }
        return false;
    }

    /// <summary>Reads one SMP frame or TDS packet and files its bytes with its session.</summary>
    private void ReadFrame()
    {
        var first = ReadExact(1)[0];
        if (first != SmpId)
        {
            var header = ReadExact(7);
            var length = (header[1] << 8) | header[2];
            Sessions[-1].Inbound.Add(first);
            Sessions[-1].Inbound.AddRange(header);
            Sessions[-1].Inbound.AddRange(ReadExact(length - 8));
            return;
        }
        var smp = ReadExact(15);
        var flags = smp[0];
        var sid = BinaryPrimitives.ReadUInt16LittleEndian(smp.AsSpan(1));
        var frameLength = BinaryPrimitives.ReadInt32LittleEndian(smp.AsSpan(3));
        var seq = BinaryPrimitives.ReadUInt32LittleEndian(smp.AsSpan(7));
        var window = BinaryPrimitives.ReadUInt32LittleEndian(smp.AsSpan(11));
        var data = ReadExact(frameLength - 16);
        if (flags == Syn)
        {
            Sessions[sid] = new Session { PeerWindow = window };
            return;
        }
        var session = Sessions[sid];
        session.PeerWindow = window;
        if (flags == Fin)
        {
            WriteSmp(sid, Fin, session.Sent, Array.Empty<byte>());
            Sessions.Remove(sid);
        }
        else if (flags == Data)
        {
            session.Received = seq;
            session.Inbound.AddRange(data);
            WriteSmp(sid, Ack, session.Sent, Array.Empty<byte>());
        }
    }

    private void WriteSmp(int sid, byte flags, uint seq, byte[] data)
    {
        var header = new byte[16];
        header[0] = SmpId;
        header[1] = flags;
        BinaryPrimitives.WriteUInt16LittleEndian(header.AsSpan(2), (ushort)sid);
        BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(4), 16 + data.Length);
        BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(8), seq);
        BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(12), Sessions[sid].Received + Window);
        Stream.Write(header);
        Stream.Write(data);
    }

    /// <summary>Sends a reply message in TDS packets; inside SMP, each packet waits for the peer's window.</summary>
    private void Send(int sid, byte[] payload)
    {
        var session = Sessions[sid];
        var chunk = PacketSize - 8;
        var offset = 0;
        do
        {
            var size = Math.Min(chunk, payload.Length - offset);
            var packet = new byte[size + 8];
            packet[0] = Reply;
            packet[1] = (byte)(offset + size == payload.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(4), 0x33);
            packet[6] = ++session.PacketId;
            Array.Copy(payload, offset, packet, 8, size);
            if (sid < 0)
            {
                Stream.Write(packet);
            }
            else
            {
                while (session.Sent + 1 > session.PeerWindow) ReadFrame();
                WriteSmp(sid, Data, ++session.Sent, packet);
            }
            offset += size;
        } while (offset < payload.Length);
        Stream.Flush();
    }

    // ---- PRELOGIN and LOGIN7 ----

    private static byte[] PreLoginReply(byte[] request)
    {
        byte mars = 0;
        for (var i = 0; request[i] != 0xFF; i += 5)
        {
            if (request[i] == 0x04) mars = request[(request[i + 1] << 8) | request[i + 2]];
        }
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS
        var options = new (byte Token, byte[] Value)[] { (0, new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 0x02 }), (2, new byte[] { 0 }), (3, Array.Empty<byte>()), (4, new[] { mars }) };
        var reply = new List<byte>();
        var offset = options.Length * 5 + 1;
        foreach (var (token, value) in options)
        {
            reply.AddRange(new[] { token, (byte)(offset >> 8), (byte)offset, (byte)(value.Length >> 8), (byte)value.Length });
            offset += value.Length;
        }
        reply.Add(0xFF);
        foreach (var (_, value) in options) reply.AddRange(value);
        return reply.ToArray();
    }

    private static string LoginString(byte[] login, int at) =>
        Encoding.Unicode.GetString(login, BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(at)), BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(at + 2)) * 2);

    private byte[] Login(byte[] login)
    {
        PacketSize = BinaryPrimitives.ReadInt32LittleEndian(login.AsSpan(8));
        var user = LoginString(login, 40);
        // LOGIN7 carries the password with each byte's nibbles swapped and XORed with 0xA5.
        var password = login.Skip(BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(44))).Take(BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(46)) * 2)
            .Select(b => (byte)(((b ^ 0xA5) << 4 | (b ^ 0xA5) >> 4) & 0xFF)).ToArray();
        var database = Database = LoginString(login, 68);
        var tokens = new Tokens();
        try
        {
            var builder = new MySqlConnectionStringBuilder(MariaDb) { UserID = user, Password = Encoding.Unicode.GetString(password), AllowUserVariables = true };
            Db = new MySqlConnection(builder.ConnectionString);
            Db.Open();
            if (!string.IsNullOrEmpty(database))
            {
                new MySqlCommand($"CREATE DATABASE IF NOT EXISTS `{database.Replace("`", "``")}`", Db).ExecuteNonQuery();
                Db.ChangeDatabase(database);
            }
        }
        catch (MySqlException e)
        {
            return Error(tokens, $"Login failed for user '{user}'. {e.Message}", 0xFD, 18456, 14);
        }
        tokens.EnvChange(1, tokens.BVarChar(database), tokens.BVarChar("master"));
        tokens.EnvChange(7, new[] { (byte)Tokens.Collation.Length }.Concat(Tokens.Collation).ToArray(), new byte[] { 0 });
        tokens.EnvChange(4, tokens.BVarChar(PacketSize.ToString()), tokens.BVarChar("4096"));
        var name = tokens.BVarChar("PelvoNia stand-in SQL Server");
        tokens.Byte(0xAD);
        tokens.UShort(1 + 4 + name.Length + 4);
        tokens.Bytes(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
        tokens.Bytes(name);
        tokens.Bytes(new byte[] { 16, 0, 0x07, 0xD0 });
        tokens.Bytes(Done(0xFD, 0, 0));
        return tokens.ToArray();
    }

    // ---- requests ----

    private static int SkipAllHeaders(byte[] payload) => BinaryPrimitives.ReadInt32LittleEndian(payload);

    private byte[] Batch(byte[] payload)
    {
        var start = SkipAllHeaders(payload);
        return Execute(Encoding.Unicode.GetString(payload, start, payload.Length - start), new List<MySqlParameter>(), false);
    }

    private byte[] Rpc(byte[] payload)
    {
        var reader = new TdsReader(payload, SkipAllHeaders(payload));
        var nameLength = reader.UShort();
        // Only ProcID 10 is recognised. Other ProcIDs become "?" and end in the not-found error
        // below, where SQL Server would run sp_prepare, sp_execute and its other numbered
        // procedures.
        var procedure = nameLength == 0xFFFF ? (reader.UShort() == 10 ? "sp_executesql" : "?") : reader.Text(nameLength);
        reader.UShort();
        var values = new List<(string Name, object Value)>();
        while (!reader.End)
        {
            var name = reader.Text(reader.Byte());
            reader.Byte();
            values.Add((name, reader.Value()));
        }
        if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            return Error(new Tokens(), $"Could not find stored procedure '{procedure}'.", 0xFE, 2812);
        }
        var declared = values.Count > 1 ? ((string)values[1].Value).Split(',').Select(x => x.Trim().Split(' ')[0]).ToList() : new List<string>();
        var twice = declared.GroupBy(x => x, StringComparer.OrdinalIgnoreCase).FirstOrDefault(x => x.Count() > 1);
        if (twice != null)
        {
            return Error(new Tokens(), $"The variable name '{twice.Key}' has already been declared. Variable names must be unique within a query batch or stored procedure.", 0xFE, 134, 15);
        }
        var parameters = values.Skip(2).Select(x => new MySqlParameter(x.Name, x.Value ?? DBNull.Value)).ToList();
        return Execute((string)values[0].Value, parameters, true);
    }

    private byte[] Execute(string sql, List<MySqlParameter> parameters, bool inProcedure)
    {
        var tokens = new Tokens();
        var done = (byte)(inProcedure ? 0xFF : 0xFD);
        var translated = Translator.ToMariaDb(sql);
        if (Log) Console.WriteLine($"{sql}\n  -> {translated}  [{string.Join(", ", parameters.Select(x => x.ParameterName))}]");
        try
        {
            using var command = new MySqlCommand(translated, Db);
            command.Parameters.AddRange(parameters.ToArray());
            using var reader = command.ExecuteReader();
            var more = true;
            while (more)
            {
                var rows = reader.FieldCount > 0 ? tokens.Result(reader) : reader.RecordsAffected;
                more = reader.NextResult();
                tokens.Bytes(Done(done, (ushort)(0x10 | (more ? 0x01 : 0)), Math.Max(rows, 0)));
            }
        }
        catch (MySqlException e)
        {
            if (Log) Console.WriteLine("  !! " + e.Message);
            // The MariaDB error code is reported as 50000 plus that code, not as a SQL Server
            // error number, so MariaDB code 1062 reaches the client as 51062.
            return Error(tokens, e.Message, inProcedure ? (byte)0xFE : (byte)0xFD, 50000 + e.Number);
        }
        if (inProcedure)
        {
            tokens.Byte(0x79);
            tokens.Int(0);
            tokens.Bytes(Done(0xFE, 0, 0));
        }
        return tokens.ToArray();
    }

    private static byte[] Done(byte token, ushort status, long rows)
    {
        var done = new Tokens();
        done.Byte(token);
        done.UShort(status);
        done.UShort(0);
        done.Long(rows);
        return done.ToArray();
    }

    private static byte[] Error(Tokens tokens, string message, byte doneToken, int number = 50000, byte severity = 16)
    {
        var error = new Tokens();
        error.Int(number);
        error.Byte(1);
        error.Byte(severity);
        error.UShort(message.Length);
        error.Bytes(Encoding.Unicode.GetBytes(message));
        error.Bytes(error.BVarChar("stand-in"));
        error.Bytes(error.BVarChar(""));
        error.Int(1);
        var body = error.ToArray();
        tokens.Byte(0xAA);
        tokens.UShort(body.Length);
        tokens.Bytes(body);
        tokens.Bytes(Done(doneToken, 0x02, 0));
        return tokens.ToArray();
    }
}
