using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;
using System.Xml;

namespace RalsaZo.Library.WCF
{
    /// <summary>
    /// Hosts a WCF service contract as JSON over HTTPS at https://host:port/serviceName: every operation takes its one
    /// parameter from the JSON body and answers JSON (Newtonsoft), runs on the thread that called Start (the UI thread),
    /// and every answer carries the CORS headers the ERP page needs.
    /// </summary>
    public class JSONServiceHost
    {
        public delegate void CheckServiceCompletedEventHandler(bool success, byte[] result, Exception exception);

        public event CheckServiceCompletedEventHandler CheckServiceCompleted;
        public event EventHandler ServiceOpening;
        public event EventHandler ServiceOpened;
        public event EventHandler ServiceFaulted;
        public event EventHandler ServiceClosing;
        public event EventHandler ServiceClosed;
        public event EventHandler<UnknownMessageReceivedEventArgs> ServiceUnknownMessageReceived;

        private readonly bool allHostNames;
        private WebServiceHost host;

        public string Url { get; private set; }

        public JSONServiceHost(string host, int port, bool allHostNames, string serviceName)
        {
            this.allHostNames = allHostNames;
            Url = $"https://{host}:{port}/{serviceName}";
        }

        public void Start(Type serviceType, Type contractType, bool helpEnabled)
        {
            host = new WebServiceHost(serviceType, new Uri(Url));
            host.Opening += (s, e) => ServiceOpening?.Invoke(this, e);
            host.Opened += (s, e) => ServiceOpened?.Invoke(this, e);
            host.Faulted += (s, e) => ServiceFaulted?.Invoke(this, e);
            host.Closing += (s, e) => ServiceClosing?.Invoke(this, e);
            host.Closed += (s, e) => ServiceClosed?.Invoke(this, e);
            host.UnknownMessageReceived += (s, e) => ServiceUnknownMessageReceived?.Invoke(this, e);

            var binding = new WebHttpBinding(WebHttpSecurityMode.Transport)
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                HostNameComparisonMode = allHostNames ? HostNameComparisonMode.StrongWildcard : HostNameComparisonMode.Exact,
                ContentTypeMapper = new RawContentTypeMapper()
            };
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            ServiceEndpoint endpoint = host.AddServiceEndpoint(contractType, binding, "");
            endpoint.Behaviors.Add(new JsonBehavior(SynchronizationContext.Current) { HelpEnabled = helpEnabled });
            host.Open();
        }

        public void Stop()
        {
            if (host == null)
                return;
            try { host.Close(); }
            catch { host.Abort(); }
        }

        public CommunicationState GetState()
        {
            return host != null ? host.State : CommunicationState.Closed;
        }

        /// <summary>GETs the url; the result comes back through CheckServiceCompleted on the calling thread's context.</summary>
        public void CheckServiceAsync(string url)
        {
            var client = new WebClient();
            client.DownloadDataCompleted += (sender, e) =>
            {
                client.Dispose();
                bool success = e.Error == null && !e.Cancelled;
                CheckServiceCompleted?.Invoke(success, success ? e.Result : null, e.Error);
            };
            client.DownloadDataAsync(new Uri(url));
        }

        private class RawContentTypeMapper : WebContentTypeMapper
        {
            public override WebContentFormat GetMessageFormatForContentType(string contentType)
            {
                return WebContentFormat.Raw;
            }
        }

        private class JsonBehavior : WebHttpBehavior
        {
            private readonly SynchronizationContext context;

            public JsonBehavior(SynchronizationContext context)
            {
                this.context = context;
            }

            public override void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
                base.ApplyDispatchBehavior(endpoint, endpointDispatcher);
                foreach (DispatchOperation operation in endpointDispatcher.DispatchRuntime.Operations)
                {
                    OperationDescription description = endpoint.Contract.Operations.Find(operation.Name);
                    if (description == null)
                        continue;
                    operation.Formatter = new JsonFormatter(description.SyncMethod);
                    if (context != null)
                        operation.Invoker = new ContextInvoker(operation.Invoker, context);
                }
            }
        }

        private class JsonFormatter : IDispatchMessageFormatter
        {
            private readonly MethodInfo method;

            public JsonFormatter(MethodInfo method)
            {
                this.method = method;
            }

            public void DeserializeRequest(Message message, object[] parameters)
            {
                ParameterInfo[] infos = method.GetParameters();
                if (infos.Length == 0)
                    return;
                string body = null;
                if (!message.IsEmpty)
                {
                    using (XmlDictionaryReader reader = message.GetReaderAtBodyContents())
                    {
                        reader.ReadStartElement("Binary");
                        body = Encoding.UTF8.GetString(reader.ReadContentAsBase64());
                    }
                }
                parameters[0] = string.IsNullOrWhiteSpace(body) ? null : JsonConvert.DeserializeObject(body, infos[0].ParameterType);
            }

            public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
            {
                OutgoingWebResponseContext response = WebOperationContext.Current.OutgoingResponse;
                response.Headers["Access-Control-Allow-Origin"] = "*";
                response.Headers["Access-Control-Allow-Methods"] = "GET, POST, PUT, DELETE, OPTIONS";
                response.Headers["Access-Control-Allow-Headers"] = "Content-Type, Accept, Authorization, X-Requested-With";
                response.Headers["Access-Control-Max-Age"] = "1728000";

                byte[] bytes;
                if (result is Stream stream)
                {
                    using (var memory = new MemoryStream())
                    {
                        stream.CopyTo(memory);
                        bytes = memory.ToArray();
                    }
                    if (string.IsNullOrEmpty(response.ContentType))
                        response.ContentType = "application/octet-stream";
                }
                else
                {
                    bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
                    response.ContentType = "application/json; charset=utf-8";
                }
                Message reply = Message.CreateMessage(messageVersion, null, new RawBodyWriter(bytes));
                reply.Properties[WebBodyFormatMessageProperty.Name] = new WebBodyFormatMessageProperty(WebContentFormat.Raw);
                return reply;
            }
        }

        private class RawBodyWriter : BodyWriter
        {
            private readonly byte[] bytes;

            public RawBodyWriter(byte[] bytes) : base(true)
            {
                this.bytes = bytes;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement("Binary");
                writer.WriteBase64(bytes, 0, bytes.Length);
                writer.WriteEndElement();
            }
        }

        /// <summary>Runs each operation on the synchronization context of the thread that started the host.</summary>
        private class ContextInvoker : IOperationInvoker
        {
            private readonly IOperationInvoker inner;
            private readonly SynchronizationContext context;

            public ContextInvoker(IOperationInvoker inner, SynchronizationContext context)
            {
                this.inner = inner;
                this.context = context;
            }

            public bool IsSynchronous => true;

            public object[] AllocateInputs() => inner.AllocateInputs();

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                OperationContext operationContext = OperationContext.Current;
                object result = null;
                object[] innerOutputs = null;
                Exception error = null;
                context.Send(_ =>
                {
                    OperationContext previous = OperationContext.Current;
                    OperationContext.Current = operationContext;
                    try { result = inner.Invoke(instance, inputs, out innerOutputs); }
                    catch (Exception ex) { error = ex; }
                    finally { OperationContext.Current = previous; }
                }, null);
                if (error != null)
                    throw error;
                outputs = innerOutputs;
                return result;
            }

            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) => throw new NotSupportedException();

            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) => throw new NotSupportedException();
        }
    }
}
