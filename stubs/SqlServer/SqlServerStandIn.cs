// Stand-in for SQL Server, for this project's example and tests. It speaks just enough of TDS for
// System.Data.SqlClient to sign in and call stored procedures with VarChar parameters. A stored procedure is a row
// of the table Procedures(Name, Body) of an in-memory SQLite database loaded from a script; its Body runs with the
// call's parameters bound by name. Sign-in is not rebuilt: every login is accepted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

public static class SqlServerStandIn
{
    // A column's or OUTPUT parameter's type: user type 0, nullable, NVARCHAR(4000) with the collation.
    static readonly byte[] NullableNVarChar = Convert.FromHexString("00000000" + "0100" + "E7401F" + "0904D00034");
    static readonly Encoding VarChar = CodePagesEncodingProvider.Instance.GetEncoding(1252);
    static readonly byte[] Prelogin = Convert.FromHexString("0000100006" + "0100160001" + "0400170001" + "FF" + "100000000000" + "02" + "00");
    static readonly byte[] Login = Convert.FromHexString("E30800070509" + "04D0003400" + "AD12000174000004" + "04" +
        "7300740075006200" + "10000000" + "FD" + "00000000" + "0000000000000000");

    public static void Main(string[] args)
    {
        var listener = Start(args[0], args.Length > 1 ? int.Parse(args[1]) : 1433);
        Console.WriteLine("Stand-in SQL Server ready on " + listener.LocalEndpoint);
        Thread.Sleep(Timeout.Infinite);
    }

    // Runs the SQLite script into an in-memory database and serves it on 127.0.0.1:port (0: any free port).
    public static TcpListener Start(string script, int port)
    {
        var db = new SqliteConnection("Data Source=:memory:");
        db.Open();
        using (var load = db.CreateCommand())
        {
            load.CommandText = File.ReadAllText(script);
            load.ExecuteNonQuery();
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client, db)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { } // the listener was stopped
        }) { IsBackground = true }.Start();
        return listener;
    }

    static void Serve(TcpClient client, SqliteConnection db)
    {
        try
        {
            using (client)
            {
                var stream = client.GetStream();
                byte[] message;
                while ((message = Read(stream, out byte type)) != null)
                {
                    if (type == 0x12) Send(stream, Prelogin);
                    else if (type == 0x10) Send(stream, Login);
                    else if (type == 0x03) Send(stream, Call(message, db));
                }
            }
        }
        catch (Exception e) { Console.Error.WriteLine("connection closed: " + e.Message); }
    }

    // One message: the payloads of its packets up to the one marked last; null when the client has gone.
    static byte[] Read(Stream stream, out byte type)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        do
        {
            if (stream.ReadAtLeast(header, 8, false) < 8) { type = 0; return null; }
            var payload = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(payload);
            message.Write(payload);
        } while ((header[1] & 1) == 0);
        type = header[0];
        return message.ToArray();
    }

    static void Send(Stream stream, byte[] reply)
    {
        int at = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(4096 - 8, reply.Length - at);
            bool last = at + n == reply.Length;
            stream.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
            stream.Write(reply, at, n);
            at += n;
        } while (at < reply.Length);
    }

    // A stored procedure call: its result set, then a RETURNVALUE per OUTPUT parameter, or an error.
    static byte[] Call(byte[] message, SqliteConnection db)
    {
        string name = "";
        try
        {
            var r = new BinaryReader(new MemoryStream(message));
            r.ReadBytes(r.ReadInt32() - 4); // ALL_HEADERS
            name = Text(r, r.ReadUInt16());
            r.ReadUInt16(); // option flags
            var parameters = new List<(string Name, bool Output, object Value)>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string parameter = Text(r, r.ReadByte());
                bool output = (r.ReadByte() & 1) != 0;
                if (r.ReadByte() != 0xA7) throw new NotSupportedException("Only VarChar parameters are served.");
                r.ReadBytes(7); // maximum length, collation
                int length = r.ReadUInt16();
                parameters.Add((parameter, output, length == 0xFFFF ? DBNull.Value : VarChar.GetString(r.ReadBytes(length))));
            }
            lock (db)
            {
                var find = db.CreateCommand();
                find.CommandText = "SELECT Body FROM Procedures WHERE Name = $name";
                find.Parameters.AddWithValue("$name", name);
                if (find.ExecuteScalar() is not string body)
                    return Error(2812, 62, "Could not find stored procedure '" + name + "'.", name);
                var run = db.CreateCommand();
                run.CommandText = body;
                foreach (var p in parameters) run.Parameters.AddWithValue(p.Name, p.Value);
                var reply = new MemoryStream();
                var w = new BinaryWriter(reply);
                var first = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                using (var reader = run.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount == 0) continue;
                        w.Write((byte)0x81);
                        w.Write((ushort)reader.FieldCount);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Every column is described as nullable NVARCHAR and every value is
                            // sent as its invariant-culture text, so a SQLite number such as
                            // 1250.5 reaches the client as the string "1250.5"; SQL Server instead
                            // sends each column with its own type.
                            w.Write(NullableNVarChar);
                            Name(w, reader.GetName(i));
                        }
                        while (reader.Read())
                        {
                            w.Write((byte)0xD1);
                            bool firstRow = first.Count == 0;
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                object value = reader.GetValue(i);
                                if (firstRow) first.TryAdd(reader.GetName(i), value);
                                Value(w, value);
                            }
                        }
                    } while (reader.NextResult());
                }
                for (int i = 0; i < parameters.Count; i++)
                {
                    if (!parameters[i].Output) continue;
                    w.Write((byte)0xAC);
                    w.Write((ushort)i);
                    Name(w, parameters[i].Name);
                    w.Write((byte)1);
                    w.Write(NullableNVarChar);
                    // An OUTPUT parameter gets the first row's value from the column whose name
                    // matches the parameter without its @, or null when no column matches; SQL
                    // Server returns whatever the procedure assigned to the parameter.
                    Value(w, first.GetValueOrDefault(parameters[i].Name.TrimStart('@')));
                }
                Done(w, 0);
                return reply.ToArray();
            }
        }
        catch (Exception e)
        {
            // Any failure, such as a parameter that is not VarChar or a SQLite error, comes back
            // as error number 50000 with state 1, rather than the number SQL Server would raise
            // for that fault.
            return Error(50000, 1, e.Message, name);
        }
    }

    static byte[] Error(int number, byte state, string message, string procedure)
    {
        var reply = new MemoryStream();
        var w = new BinaryWriter(reply);
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 8 + 1 + 2 * procedure.Length + 4));
        w.Write(number);
        w.Write(state);
        w.Write((byte)16); // class: raised as SqlException
        w.Write((ushort)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        Name(w, "stub");
        Name(w, procedure);
        w.Write(1); // line
        Done(w, 2);
        return reply.ToArray();
    }

    static void Done(BinaryWriter w, ushort status)
    {
        w.Write((byte)0xFE);
        w.Write(status);
        w.Write((ushort)0);
        w.Write(0L);
    }

    static string Text(BinaryReader r, int chars) => Encoding.Unicode.GetString(r.ReadBytes(2 * chars));

    static void Name(BinaryWriter w, string name)
    {
        w.Write((byte)name.Length);
        w.Write(Encoding.Unicode.GetBytes(name));
    }

    static void Value(BinaryWriter w, object value)
    {
        if (value == null || value is DBNull)
        {
            w.Write((ushort)0xFFFF);
            return;
        }
        var bytes = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
        w.Write((ushort)bytes.Length);
        w.Write(bytes);
    }
}
