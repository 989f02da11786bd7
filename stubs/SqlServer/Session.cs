// Stands in for SQL Server, which cannot run here: one client connection, from PRELOGIN to the
// batches, RPCs and transaction requests it sends.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Serves one TCP connection on its own thread.
    /// </summary>
    internal sealed class Session
    {
        private readonly TcpClient client;
        private readonly Engine engine;
        private readonly PacketStream packets;
        private long transactionId;

        public Session(TcpClient client, Engine engine)
        {
            this.client = client;
            this.engine = engine;
            packets = new PacketStream(client.GetStream());
        }

        /// <summary>
        /// True between a begin and its commit or rollback; the session keeps the database then.
        /// </summary>
        public bool InTransaction { get; private set; }

        public void Run()
        {
            try
            {
                byte[] message;
                while ((message = packets.Read(out byte type)) != null)
                {
                    var reader = new RequestReader(message);
                    var response = new Writer();
                    try
                    {
                        Dispatch(type, message, reader, response);
                    }
                    catch (Exception e) when (!(e is System.IO.IOException))
                    {
                        engine.Log("!! " + e);
                        response = new Writer();
                        response.Error(e as SqlError ?? new SqlError(50000, "The stand-in failed: " + e.Message));
                        response.Done(0xFD, Writer.DoneError, 0, 0);
                    }
                    packets.Write(0x04, response.ToArray());
                }
            }
            catch (System.IO.IOException)
            {
                // The client went away.
            }
            finally
            {
                if (InTransaction)
                {
                    InTransaction = false;
                    engine.EndTransaction(this, false);
                }
                client.Close();
            }
        }

        /// <summary>
        /// Answers one client message by its TDS packet type.
        /// </summary>
        private void Dispatch(byte type, byte[] message, RequestReader reader, Writer response)
        {
            switch (type)
            {
                case 0x12:
                    PreLogin(response);
                    break;
                case 0x10:
                    Login(reader, response);
                    break;
                case 0x01:
                    reader.SkipAllHeaders();
                    engine.Log("-- SQL batch");
                    Execute(response, reader.Unicode((message.Length - reader.Position) / 2), null, null, false);
                    break;
                case 0x03:
                    Rpc(reader, response);
                    break;
                case 0x0E:
                    Transaction(reader, response);
                    break;
                // An attention message (type 6) also ends up here and gets an error, where SQL
                // Server would cancel the running request and answer with a DONE marked as an
                // attention.
                default:
                    response.Error(new SqlError(4002, "The stand-in does not take TDS messages of type " + type + "."));
                    response.Done(0xFD, Writer.DoneError, 0, 0);
                    break;
            }
        }

        /// <summary>
        /// Answers with version 11.0.2100 and "encryption not supported", so the login follows in
        /// the clear.
        /// </summary>
        private static void PreLogin(Writer response)
        {
            byte[][] options = { new byte[] { 11, 0, 0x08, 0x34, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                response.Bytes(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            response.Byte(0xFF);
            foreach (byte[] option in options)
            {
                response.Bytes(option);
            }
        }

        /// <summary>
        /// Accepts any login and takes the client's packet size and database name.
        /// </summary>
        private void Login(RequestReader reader, Writer response)
        {
            // No user name or password is read, so every login succeeds; SQL Server checks them
            // before it sends its LOGINACK.
            reader.Position = 8;
            int packetSize = reader.Int();
            reader.Position = 68;
            int databaseOffset = reader.UShort();
            int databaseLength = reader.UShort();
            reader.Position = databaseOffset;
            string database = databaseLength > 0 ? reader.Unicode(databaseLength) : "blazeDB";
            response.EnvChange(1, database, "master");
            response.EnvChange(7, Writer.Collation, new byte[0]);
            response.LoginAck();
            response.EnvChange(4, packetSize.ToString(), "4096");
            response.Done(0xFD, 0, 0, 0);
            packets.PacketSize = Math.Max(512, Math.Min(packetSize, 32767));
        }

        /// <summary>
        /// sp_executesql (procedure id 10) runs its statement with the named parameters; the
        /// stand-in takes no other RPC.
        /// </summary>
        private void Rpc(RequestReader reader, Writer response)
        {
            reader.SkipAllHeaders();
            if (reader.UShort() != 0xFFFF || reader.UShort() != 10)
            {
                response.Error(new SqlError(2812, "The stand-in runs no procedure by RPC other than sp_executesql."));
                response.Done(0xFE, Writer.DoneError, 0, 0);
                return;
            }
            reader.UShort();
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var outputs = new List<string>();
            var positional = new List<object>();
            var trace = new StringBuilder("-- RPC sp_executesql");
            while (!reader.AtEnd)
            {
                string name = reader.BVarChar();
                byte status = reader.Byte();
                object value = reader.Value(out bool isNull);
                trace.Append(positional.Count + values.Count > 0 ? ", " : " ").Append(name).Append(" 0x").Append(reader.LastType.ToString("X2"))
                    .Append((status & 1) != 0 ? " output" : "").Append(" = ").Append(isNull ? "NULL" : value is string text ? "'" + (text.Length > 40 ? text.Substring(0, 40) + "..." : text) + "'" : value);
                if (name.Length == 0)
                {
                    positional.Add(value);
                    continue;
                }
                values[name] = value;
                if ((status & 1) != 0)
                {
                    outputs.Add(name);
                }
            }
            engine.Log(trace.ToString());
            Execute(response, (string)positional[0], values, outputs, true);
        }

        /// <summary>
        /// Runs a batch and writes its results; RPCs end with the return status, the output
        /// parameters and DONEPROC.
        /// </summary>
        private void Execute(Writer response, string sql, Dictionary<string, object> values, List<string> outputs, bool rpc)
        {
            values = values ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var results = new List<Result>();
            SqlError error = null;
            try
            {
                engine.Enter(this);
                try
                {
                    engine.RunBatch(sql, values, results);
                }
                finally
                {
                    engine.Leave(this);
                }
            }
            catch (SqlError e)
            {
                error = e;
            }
            byte done = rpc ? (byte)0xFF : (byte)0xFD;
            foreach (Result result in results)
            {
                ushort status = Writer.DoneMore;
                if (result.Names != null)
                {
                    response.ColMetadata(result.Names, result.Types, result.Plp);
                    foreach (object[] row in result.Rows)
                    {
                        response.Row(result.Types, result.Plp, row);
                    }
                    status |= Writer.DoneCount;
                }
                else if (result.Count >= 0)
                {
                    status |= Writer.DoneCount;
                }
                response.Done(done, status, (ushort)(result.Names != null ? 0xC1 : 0), result.Names != null ? result.Rows.Count : Math.Max(0, result.Count));
            }
            if (error != null)
            {
                engine.Log("!! " + error.Number + " " + error.Message);
                response.Error(error);
                response.Done(done, Writer.DoneError | Writer.DoneMore, 0, 0);
            }
            if (rpc)
            {
                response.ReturnStatus(error != null ? -6 : 0);
                for (int i = 0; i < outputs.Count; i++)
                {
                    object value = values[outputs[i]];
                    response.ReturnValue(i, outputs[i], Writer.TypeOf(value), value);
                }
            }
            response.Done(rpc ? (byte)0xFE : (byte)0xFD, error != null ? Writer.DoneError : (ushort)0, 0, 0);
        }

        /// <summary>
        /// Transaction manager requests: begin (5), commit (7) and rollback (8).
        /// </summary>
        private void Transaction(RequestReader reader, Writer response)
        {
            reader.SkipAllHeaders();
            int request = reader.UShort();
            byte[] id = BitConverter.GetBytes(transactionId);
            try
            {
                engine.Log("-- transaction " + (request == 5 ? "begin" : request == 7 ? "commit" : request == 8 ? "rollback" : request.ToString()));
                if (request == 5)
                {
                    engine.BeginTransaction(this);
                    InTransaction = true;
                    id = BitConverter.GetBytes(++transactionId);
                    response.EnvChange(8, id, new byte[0]);
                }
                else if (request == 7 || request == 8)
                {
                    InTransaction = false;
                    engine.EndTransaction(this, request == 7);
                    response.EnvChange((byte)(request == 7 ? 9 : 10), new byte[0], id);
                }
                else
                {
                    // A savepoint request (9) also ends here, though SQL Server takes it; the
                    // flags by which a commit or rollback starts a new transaction are not read
                    // either.
                    throw new SqlError(8509, "The stand-in has no distributed transactions.");
                }
                response.Done(0xFD, 0, 0, 0);
            }
            catch (SqlError e)
            {
                response.Error(e);
                response.Done(0xFD, Writer.DoneError, 0, 0);
            }
        }
    }
}
