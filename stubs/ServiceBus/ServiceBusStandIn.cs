// Stands in for Azure Service Bus, which 005 reaches through the Azure.Messaging.ServiceBus client (setting
// CALLANIX:ServiceBusConnection). It listens on 127.0.0.1 over plain AMQP 1.0 (the client's development-emulator mode:
// "Endpoint=sb://127.0.0.1:PORT;SharedAccessKeyName=...;SharedAccessKey=...;UseDevelopmentEmulator=true") and keeps
// queues in memory, made on first use. Only what 005 and the worker call: send (one message or a batch), scheduled
// enqueue (x-opt-scheduled-enqueue-time: the message waits until then), receive (receive-and-delete) and peek
// (com.microsoft:peek-message on {queue}/$management). Tokens put on $cbs are accepted unchecked.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Amqp;
using Amqp.Framing;
using Amqp.Listener;
using Amqp.Sasl;
using Amqp.Types;

namespace ServiceBusStandIn;

public sealed class ServiceBus : IDisposable
{
    private readonly ContainerHost _host;
    private readonly ConcurrentDictionary<string, Queue> _queues = new();

    public int Port { get; }
    /// <summary>The connection string the client takes (CALLANIX:ServiceBusConnection).</summary>
    public string ConnectionString => $"Endpoint=sb://127.0.0.1:{Port};SharedAccessKeyName=StandIn;SharedAccessKey=StandIn;UseDevelopmentEmulator=true";

    /// <summary>Starts listening on 127.0.0.1:port (port 0 takes a free one).</summary>
    public ServiceBus(int port = 0)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Port = port;
        _host = new ContainerHost(new Address($"amqp://127.0.0.1:{port}"));
        // The client signs in with SASL mechanism MSSBCBS (anonymous, the token goes on $cbs afterwards).
        _host.Listeners[0].SASL.EnableMechanism(new Symbol("MSSBCBS"), SaslProfile.Anonymous);
        _host.RegisterRequestProcessor("$cbs", new Cbs());
        // Queues and their $management nodes are made when a link first names them.
        _host.AddressResolver = (host, attach) =>
        {
            string address = attach.Role ? ((Source)attach.Source).Address : ((Target)attach.Target).Address;
            // The reply echoes the attach; the client sizes its batches by this (Service Bus standard tier's 256 KB).
            attach.MaxMessageSize = 262144;
            if (address == "$cbs") return null;
            // Senders and receivers name the queue as "/{queue}", its management node as "{queue}/$management".
            string name = address.TrimStart('/');
            if (name.EndsWith("/$management")) name = name[..^"/$management".Length];
            lock (_queues)
            {
                if (!_queues.ContainsKey(name))
                {
                    var queue = new Queue();
                    host.RegisterMessageProcessor("/" + name, queue);
                    host.RegisterMessageSource("/" + name, queue);
                    host.RegisterRequestProcessor(name + "/$management", new Management(queue));
                    _queues[name] = queue;
                }
            }
            return null;
        };
        _host.Open();
    }

    /// <summary>How many messages a queue holds, scheduled ones included.</summary>
    public int Count(string queue) => _queues.TryGetValue(queue, out var q) ? q.Count : 0;

    public void Dispose() => _host.Close();

    private sealed class Cbs : IRequestProcessor
    {
        public int Credit => 100;

        public void Process(RequestContext requestContext)
        {
            var response = new Message { Properties = new Properties { CorrelationId = requestContext.Message.Properties?.MessageId } };
            response.ApplicationProperties = new ApplicationProperties();
            response.ApplicationProperties["status-code"] = 202;
            response.ApplicationProperties["status-description"] = "Accepted";
            requestContext.Complete(response);
        }
    }

    private sealed class Management(Queue queue) : IRequestProcessor
    {
        public int Credit => 100;

        public void Process(RequestContext requestContext)
        {
            var request = requestContext.Message;
            var response = new Message { Properties = new Properties { CorrelationId = request.Properties?.MessageId } };
            response.ApplicationProperties = new ApplicationProperties();
            if ((string)request.ApplicationProperties["operation"] == "com.microsoft:peek-message")
            {
                var body = (Map)request.Body;
                var messages = queue.Peek(Convert.ToInt64(body["from-sequence-number"]), Convert.ToInt32(body["message-count"]));
                response.ApplicationProperties["statusCode"] = messages.Count > 0 ? 200 : 204;
                var list = new List();
                foreach (var message in messages) list.Add(new Map { ["message"] = message });
                response.BodySection = new AmqpValue { Value = new Map { ["messages"] = list } };
            }
            else
            {
                response.ApplicationProperties["statusCode"] = 501;
                response.ApplicationProperties["statusDescription"] = "The stand-in serves com.microsoft:peek-message only";
            }
            requestContext.Complete(response);
        }
    }

    /// <summary>One queue: messages in order of sequence number, each visible from its scheduled time.</summary>
    private sealed class Queue : IMessageProcessor, IMessageSource
    {
        private readonly List<(long Sequence, DateTime Visible, byte[] Message)> _messages = [];
        private readonly SemaphoreSlim _changed = new(0);
        private long _sequence;

        public int Credit => 100;

        public int Count { get { lock (_messages) return _messages.Count; } }

        public void Process(MessageContext messageContext)
        {
            var message = messageContext.Message;
            // A batch (message format 0x80013700) carries each message encoded in a data section of its body.
            var parts = message.Format == 0x80013700
                ? ((Data[])message.Body).Select(d => Message.Decode(new ByteBuffer(d.Binary, 0, d.Binary.Length, d.Binary.Length)))
                : [message];
            lock (_messages)
            {
                foreach (var part in parts)
                {
                    part.MessageAnnotations ??= new MessageAnnotations();
                    var visible = part.MessageAnnotations[new Symbol("x-opt-scheduled-enqueue-time")] is DateTime at ? at.ToUniversalTime() : DateTime.UtcNow;
                    part.MessageAnnotations[new Symbol("x-opt-sequence-number")] = ++_sequence;
                    part.MessageAnnotations[new Symbol("x-opt-enqueued-time")] = DateTime.UtcNow;
                    var encoded = part.Encode();
                    _messages.Add((_sequence, visible, encoded.Buffer[encoded.Offset..(encoded.Offset + encoded.Length)]));
                }
            }
            _changed.Release();
            messageContext.Complete();
        }

        public List<byte[]> Peek(long fromSequence, int count)
        {
            lock (_messages) return _messages.Where(m => m.Sequence >= fromSequence).Take(count).Select(m => m.Message).ToList();
        }

        public async Task<ReceiveContext> GetMessageAsync(ListenerLink link)
        {
            while (link.LinkState == LinkState.Attached)
            {
                lock (_messages)
                {
                    int index = _messages.FindIndex(m => m.Visible <= DateTime.UtcNow);
                    if (index >= 0)
                    {
                        var message = _messages[index].Message;
                        _messages.RemoveAt(index);
                        return new ReceiveContext(link, Message.Decode(new ByteBuffer(message, 0, message.Length, message.Length)));
                    }
                }
                // A receiver that closes first asks for its credit back (drain) and waits for the answer.
                if (link.IsDraining)
                {
                    link.CompleteDrain();
                    return null;
                }
                await _changed.WaitAsync(TimeSpan.FromMilliseconds(200));
            }
            return null;
        }

        // Receive-and-delete: a message leaves the queue when it is sent.
        public void DisposeMessage(ReceiveContext receiveContext, DispositionContext dispositionContext) => dispositionContext.Complete();
    }
}
