// Stand-in for a MongoDB server, for running and testing this project where no MongoDB server can
// be had. It speaks just enough of the wire protocol for MongoDB.Driver 2.30: the handshake, insert
// and find, on documents kept in memory per database and collection.
using System.IO;
using System.Linq;
using MongoDB.Bson;

namespace MongoServer
{
    public static class Program
    {
        const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;
        /// <summary>
        /// Collections live only in this process's memory, keyed by database and collection name,
        /// and are lost when it exits, unlike MongoDB, which keeps them on disk.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<BsonDocument>> Collections = new();
        static int _connections;

        public static void Main(string[] args)
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 27017);
            listener.Start();
            System.Console.WriteLine("MongoDB stand-in listening on " + listener.LocalEndpoint);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new System.Threading.Thread(() => Serve(client, System.Threading.Interlocked.Increment(ref _connections))).Start();
            }
        }

        static void Serve(System.Net.Sockets.TcpClient client, int connectionId)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new BinaryReader(stream);
                try
                {
                    while (true)
                    {
                        int length = reader.ReadInt32(), requestId = reader.ReadInt32();
                        reader.ReadInt32();
                        int opCode = reader.ReadInt32();
                        var body = new BinaryReader(new MemoryStream(reader.ReadBytes(length - 16)));
                        var reply = new MemoryStream();
                        var writer = new BinaryWriter(reply);
                        // Header: length (set last), own request id, the id answered, then the opCode.
                        writer.Write(new byte[8]);
                        writer.Write(requestId);
                        if (opCode == OpQuery)
                        {
                            body.ReadInt32();
                            ReadCString(body);
                            body.ReadBytes(8);
                            writer.Write(OpReply);
                            // Flags, cursor id and starting position, then one document.
                            writer.Write(new byte[16]);
                            writer.Write(1);
                            writer.Write(Answer(ReadDocument(body), connectionId).ToBson());
                        }
                        else
                        {
                            body.ReadInt32();
                            var command = new BsonDocument();
                            var sequences = new BsonDocument();
                            while (body.BaseStream.Position < body.BaseStream.Length)
                            {
                                if (body.ReadByte() == 0)
                                {
                                    command = ReadDocument(body);
                                    continue;
                                }
                                long end = body.BaseStream.Position + body.ReadInt32();
                                var documents = new BsonArray();
                                sequences[ReadCString(body)] = documents;
                                while (body.BaseStream.Position < end)
                                {
                                    documents.Add(ReadDocument(body));
                                }
                            }
                            writer.Write(OpMsg);
                            writer.Write(0);
                            writer.Write((byte)0);
                            writer.Write(Answer(command.Merge(sequences), connectionId).ToBson());
                        }
                        writer.Seek(0, SeekOrigin.Begin);
                        writer.Write((int)reply.Length);
                        stream.Write(reply.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        static BsonDocument Answer(BsonDocument command, int connectionId)
        {
            string name = command.GetElement(0).Name;
            string ns = command.GetValue("$db", "admin").AsString + "." + command[0];
            switch (name)
            {
                case "isMaster":
                case "ismaster":
                case "hello":
                    return new BsonDocument
                    {
                        { "ok", 1 }, { "isWritablePrimary", true }, { "ismaster", true }, { "minWireVersion", 0 }, { "maxWireVersion", 17 },
                        { "maxBsonObjectSize", 16777216 }, { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 },
                        { "localTime", System.DateTime.UtcNow }, { "connectionId", connectionId }
                    };
                case "insert":
                    lock (Collections)
                    {
                        // Documents are stored as sent: no _id is added and duplicate _id values
                        // are accepted, whereas MongoDB adds a missing _id and rejects duplicates.
                        Stored(ns).AddRange(command["documents"].AsBsonArray.Select(x => x.AsBsonDocument));
                        return new BsonDocument { { "n", command["documents"].AsBsonArray.Count }, { "ok", 1 } };
                    }
                case "find":
                    lock (Collections)
                    {
                        var filter = command.GetValue("filter", new BsonDocument()).AsBsonDocument;
                        // Matching is plain equality on top-level fields; query operators and
                        // dotted paths are not interpreted, and sort, skip, limit and projection
                        // are ignored, unlike MongoDB.
                        var found = Stored(ns).Where(x => filter.All(f => x.Contains(f.Name) && x[f.Name].Equals(f.Value)));
                        // Every match goes back in firstBatch with cursor id 0, where MongoDB caps
                        // the first batch and leaves a cursor open for the rest.
                        return new BsonDocument
                        {
                            { "cursor", new BsonDocument { { "firstBatch", new BsonArray(found) }, { "id", 0L }, { "ns", ns } } }, { "ok", 1 }
                        };
                    }
                default:
                    // Every other command, such as update or delete, fails here, whereas MongoDB
                    // runs it.
                    return new BsonDocument { { "ok", 0 }, { "errmsg", "command not served by the stand-in: " + name }, { "code", 59 } };
            }
        }

        static System.Collections.Generic.List<BsonDocument> Stored(string ns)
        {
            if (!Collections.TryGetValue(ns, out var stored))
            {
                Collections[ns] = stored = new System.Collections.Generic.List<BsonDocument>();
            }
            return stored;
        }

        static BsonDocument ReadDocument(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            reader.BaseStream.Position -= 4;
            return MongoDB.Bson.Serialization.BsonSerializer.Deserialize<BsonDocument>(reader.ReadBytes(length));
        }

        static string ReadCString(BinaryReader reader)
        {
            var bytes = new System.Collections.Generic.List<byte>();
            for (byte b = reader.ReadByte(); b != 0; b = reader.ReadByte())
            {
                bytes.Add(b);
            }
            return System.Text.Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
