// Wire format shared by the TNet and Photon stand-ins and by the game server stand-in (stubs/Server):
// one JSON object per line over TCP. Call arguments are tagged by type: {"i":5} {"f":1.5} {"s":"x"} {"b":true}.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace RelayWire
{
    public static class Wire
    {
        public static JsonArray Pack(object[] args)
        {
            JsonArray a = new JsonArray();
            foreach (object o in args ?? new object[0])
            {
                // Narrower than PUN and TNet serialization: longs and doubles are narrowed to int
                // and float, and any other value, such as a Vector3 or an array, travels as its
                // ToString text and arrives as a string.
                if (o is bool b) a.Add(new JsonObject { ["b"] = b });
                else if (o is int || o is long || o is short || o is byte) a.Add(new JsonObject { ["i"] = Convert.ToInt32(o) });
                else if (o is float || o is double) a.Add(new JsonObject { ["f"] = Convert.ToSingle(o) });
                else a.Add(new JsonObject { ["s"] = o?.ToString() });
            }
            return a;
        }

        public static object[] Unpack(JsonArray a)
        {
            if (a == null) return new object[0];
            object[] r = new object[a.Count];
            for (int k = 0; k < a.Count; k++)
            {
                JsonObject o = a[k].AsObject();
                if (o.TryGetPropertyValue("b", out JsonNode b)) r[k] = (bool)b;
                else if (o.TryGetPropertyValue("i", out JsonNode i)) r[k] = (int)i;
                else if (o.TryGetPropertyValue("f", out JsonNode f)) r[k] = (float)f;
                else r[k] = (string)o["s"];
            }
            return r;
        }

        // Calls a method found by name with the given values, converting numbers where the parameter wants another type.
        public static void Invoke(object target, MethodInfo m, object[] args)
        {
            ParameterInfo[] ps = m.GetParameters();
            for (int k = 0; k < args.Length && k < ps.Length; k++)
                if (args[k] != null && !ps[k].ParameterType.IsInstanceOfType(args[k]) && args[k] is IConvertible)
                    args[k] = Convert.ChangeType(args[k], ps[k].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException); if (UnityEngine.Runtime.Rethrow) throw e.InnerException; }
        }
    }

    // One client connection: connects and reads on a background thread; what arrives waits in a queue
    // for the main thread. A failed connect queues {"op":"fail"}, a closed one {"op":"closed"}.
    public sealed class Link
    {
        readonly ConcurrentQueue<JsonObject> inbox = new ConcurrentQueue<JsonObject>();
        readonly TcpClient tcp = new TcpClient();
        volatile NetworkStream stream;
        volatile bool closed;

        public Link(string host, int port, JsonObject hello)
        {
            new Thread(() => Run(host, port, hello)) { IsBackground = true, Name = "relay " + port }.Start();
        }

        void Run(string host, int port, JsonObject hello)
        {
            try
            {
                if (!tcp.ConnectAsync(host, port).Wait(5000)) throw new TimeoutException("connect timeout");
                stream = tcp.GetStream();
                Send(hello);
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                    if (line.Length > 0) inbox.Enqueue(JsonNode.Parse(line).AsObject());
                if (!closed) inbox.Enqueue(new JsonObject { ["op"] = "closed" });
            }
            catch (Exception e)
            {
                Exception x = e is AggregateException a && a.InnerException != null ? a.InnerException : e;
                if (!closed) inbox.Enqueue(new JsonObject { ["op"] = stream == null ? "fail" : "closed", ["msg"] = x.Message });
            }
        }

        public bool TryTake(out JsonObject m) { return inbox.TryDequeue(out m); }

        public void Send(JsonObject m)
        {
            NetworkStream s = stream;
            if (s == null || closed) return;
            byte[] b = Encoding.UTF8.GetBytes(m.ToJsonString() + "\n");
            lock (this) { try { s.Write(b, 0, b.Length); } catch (Exception) { } }
        }

        public void Close()
        {
            closed = true;
            try { tcp.Close(); } catch (Exception) { }
        }
    }
}
