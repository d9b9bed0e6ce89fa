// Stand-in for SQL Server, which can't run on these machines. It speaks just enough of the TDS 7.4 wire
// protocol for Mono's System.Data.SqlClient and hands each statement on to SQLite: prelogin, login (any
// login is accepted), SQL batches and sp_executesql calls with string, int and bool parameters. Result
// columns take their TDS type from the declared column type; a SQLite error comes back as a TDS error.
// Usage: dotnet stubs/SqlServer/bin/SqlServer.dll <port> <sqlite file>   (listens on 127.0.0.1)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

static class Program
{
	const int PacketSize = 4096;
	static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
	static SqliteConnection _db;

	static void Main(string[] args)
	{
		_db = new SqliteConnection("Data Source=" + args[1]);
		_db.Open();
		TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
		listener.Start();
		Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0] + ", data in " + args[1]);
		while (true)
		{
			Stream client = listener.AcceptTcpClient().GetStream();
			new Thread(() => Serve(client)) { IsBackground = true }.Start();
		}
	}

	static void Serve(Stream stream)
	{
		using (stream)
		{
			try
			{
				while (true)
				{
					byte type;
					byte[] message = Receive(stream, out type);
					MemoryStream reply = new MemoryStream();
					BinaryWriter writer = new BinaryWriter(reply);
					// PRELOGIN, LOGIN7, SQL batch (after its ALL_HEADERS), RPC; an attention is acknowledged
					if (type == 0x12) WritePrelogin(writer);
					else if (type == 0x10) WriteLogin(writer);
					else if (type == 0x01) Run(writer, Encoding.Unicode.GetString(message[BitConverter.ToInt32(message, 0)..]), new List<SqliteParameter>());
					else if (type == 0x03) RunRpc(writer, new BinaryReader(new MemoryStream(message), Encoding.Unicode));
					else WriteDone(writer, 0x20, 0, 0);
					Send(stream, reply.ToArray());
				}
			}
			catch (IOException)
			{
			}
		}
	}

	// A message may span packets; the last one has status bit 0x01.
	static byte[] Receive(Stream stream, out byte type)
	{
		MemoryStream message = new MemoryStream();
		byte[] header = new byte[8];
		do
		{
			stream.ReadExactly(header);
			byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
			stream.ReadExactly(body);
			message.Write(body);
		} while ((header[1] & 0x01) == 0);
		type = header[0];
		return message.ToArray();
	}

	// The reply goes in packets of at most PacketSize bytes; the last one has status bit 0x01.
	static void Send(Stream stream, byte[] reply)
	{
		byte packetId = 1;
		int offset = 0;
		do
		{
			int length = Math.Min(PacketSize - 8, reply.Length - offset);
			bool last = offset + length == reply.Length;
			stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 });
			stream.Write(reply, offset, length);
			offset += length;
		} while (offset < reply.Length);
	}

	static void WritePrelogin(BinaryWriter w)
	{
		// option list: VERSION (offset 11, 6 bytes), ENCRYPTION (offset 17, 1 byte: not supported), end
		w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
	}

	static void WriteLogin(BinaryWriter w)
	{
		w.Write((byte)0xE3); // ENVCHANGE: collation
		w.Write((ushort)8);
		w.Write(new byte[] { 7, 5 });
		w.Write(Collation);
		w.Write((byte)0);
		const string name = "SQL Server stand-in";
		w.Write((byte)0xAD); // LOGINACK
		w.Write((ushort)(10 + 2 * name.Length));
		w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
		WriteText(w, name, 1);
		w.Write(new byte[] { 16, 0, 0, 0 });
		WriteDone(w, 0, 0, 0);
	}

	// sp_executesql: the statement, the declaration list, then one value a named parameter.
	static void RunRpc(BinaryWriter w, BinaryReader r)
	{
		r.BaseStream.Position = r.ReadInt32() + 6; // ALL_HEADERS, 0xFFFF, proc id, options
		List<SqliteParameter> parameters = new List<SqliteParameter>();
		while (r.BaseStream.Position < r.BaseStream.Length)
		{
			string name = new string(r.ReadChars(r.ReadByte()));
			r.ReadByte(); // status
			parameters.Add(new SqliteParameter(name, ReadValue(r) ?? DBNull.Value));
		}
		Run(w, (string)parameters[0].Value, parameters.GetRange(2, parameters.Count - 2));
	}

	static object ReadValue(BinaryReader r)
	{
		byte type = r.ReadByte();
		if (type == 0x26 || type == 0x68) // INTN, BITN
		{
			r.ReadByte();
			byte length = r.ReadByte();
			if (length == 0) return null;
			long value = length == 1 ? r.ReadByte() : length == 2 ? r.ReadInt16() : length == 4 ? r.ReadInt32() : r.ReadInt64();
			return type == 0x68 ? (object)(value != 0) : value;
		}
		if (type != 0xE7) throw new NotSupportedException("TDS type " + type);
		ushort maxLength = r.ReadUInt16();
		r.ReadBytes(Collation.Length);
		if (maxLength != 0xFFFF)
		{
			ushort length = r.ReadUInt16();
			return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
		}
		if (r.ReadUInt64() == ulong.MaxValue) return null;
		MemoryStream text = new MemoryStream();
		for (int chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32())
		{
			text.Write(r.ReadBytes(chunk));
		}
		return Encoding.Unicode.GetString(text.ToArray());
	}

	// Only the T-SQL that the CMS sends and SQLite doesn't take is rewritten.
	static string Rewrite(string sql)
	{
		sql = Regex.Replace(sql, @"int IDENTITY\(1,1\) PRIMARY KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
		return Regex.Replace(sql, @"nvarchar\(max\)", "ntext", RegexOptions.IgnoreCase);
	}

	static void Run(BinaryWriter w, string sql, List<SqliteParameter> parameters)
	{
		lock (_db)
		{
			try
			{
				using (SqliteCommand command = new SqliteCommand(Rewrite(sql), _db))
				{
					command.Parameters.AddRange(parameters);
					using (SqliteDataReader reader = command.ExecuteReader())
					{
						if (reader.FieldCount == 0)
						{
							string verb = sql.TrimStart().Split(' ')[0].ToUpperInvariant();
							ushort done = verb == "INSERT" ? (ushort)0xC3 : verb == "UPDATE" ? (ushort)0xC5 : verb == "DELETE" ? (ushort)0xC4 : (ushort)0;
							WriteDone(w, done == 0 ? 0 : 0x10, done, reader.RecordsAffected);
							return;
						}
						byte[] types = new byte[reader.FieldCount];
						for (int i = 0; i < types.Length; i++)
						{
							types[i] = ColumnType(reader, i);
						}
						WriteColumns(w, reader, types);
						int rows = 0;
						for (; reader.Read(); rows++)
						{
							WriteRow(w, reader, types);
						}
						WriteDone(w, 0x10, 0xC1, rows);
					}
				}
			}
			catch (SqliteException e)
			{
				Match table = Regex.Match(e.Message, @"no such table: (\w+)");
				WriteError(w, table.Success ? 208 : 50000, table.Success ? "Invalid object name '" + table.Groups[1].Value + "'." : e.Message);
				WriteDone(w, 0x02, 0, 0);
			}
		}
	}

	static byte ColumnType(SqliteDataReader reader, int column)
	{
		string declared = reader.GetDataTypeName(column).ToLowerInvariant();
		return declared.Contains("int") ? (byte)0x26 : declared == "bit" ? (byte)0x68 : (byte)0xE7;
	}

	static void WriteColumns(BinaryWriter w, SqliteDataReader reader, byte[] types)
	{
		w.Write((byte)0x81); // COLMETADATA
		w.Write((ushort)reader.FieldCount);
		for (int i = 0; i < reader.FieldCount; i++)
		{
			w.Write(0); // user type
			w.Write((ushort)0x0009); // nullable
			byte type = types[i];
			w.Write(type);
			if (type == 0xE7)
			{
				w.Write((ushort)0xFFFF); // nvarchar(max): values go as PLP
				w.Write(Collation);
			}
			else w.Write((byte)(type == 0x26 ? 4 : 1));
			WriteText(w, reader.GetName(i), 1);
		}
	}

	static void WriteRow(BinaryWriter w, SqliteDataReader reader, byte[] types)
	{
		w.Write((byte)0xD1); // ROW
		for (int i = 0; i < reader.FieldCount; i++)
		{
			byte type = types[i];
			bool isNull = reader.IsDBNull(i);
			if (type == 0x26)
			{
				w.Write((byte)(isNull ? 0 : 4));
				if (!isNull) w.Write((int)reader.GetInt64(i));
			}
			else if (type == 0x68)
			{
				w.Write((byte)(isNull ? 0 : 1));
				if (!isNull) w.Write((byte)(reader.GetInt64(i) != 0 ? 1 : 0));
			}
			else if (isNull) w.Write(ulong.MaxValue);
			else
			{
				byte[] text = Encoding.Unicode.GetBytes(reader.GetString(i));
				w.Write((ulong)text.Length);
				if (text.Length > 0)
				{
					w.Write(text.Length);
					w.Write(text);
				}
				w.Write(0);
			}
		}
	}

	static void WriteError(BinaryWriter w, int number, string message)
	{
		const string server = "localhost";
		w.Write((byte)0xAA);
		w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4));
		w.Write(number);
		w.Write((byte)1); // state
		w.Write((byte)16); // class
		WriteText(w, message, 2);
		WriteText(w, server, 1);
		w.Write((byte)0); // procedure name
		w.Write(1); // line number
	}

	static void WriteDone(BinaryWriter w, int status, ushort command, long count)
	{
		w.Write((byte)0xFD);
		w.Write((ushort)status);
		w.Write(command);
		w.Write(count);
	}

	// A text with its character count in front, one or two bytes long.
	static void WriteText(BinaryWriter w, string text, int countBytes)
	{
		if (countBytes == 1) w.Write((byte)text.Length);
		else w.Write((ushort)text.Length);
		w.Write(Encoding.Unicode.GetBytes(text));
	}
}
