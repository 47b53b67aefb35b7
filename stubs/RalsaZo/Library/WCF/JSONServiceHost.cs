using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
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

            protected override void AddServerErrorHandlers(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
                endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new JsonErrorHandler());
            }

            public override void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
                base.ApplyDispatchBehavior(endpoint, endpointDispatcher);
                foreach (DispatchOperation operation in endpointDispatcher.DispatchRuntime.Operations)
                {
                    OperationDescription description = endpoint.Contract.Operations.Find(operation.Name);
                    if (description == null)
                        continue;
                    operation.Formatter = new JsonFormatter(description.SyncMethod, operation.Formatter);
                    if (context != null)
                        operation.Invoker = new ContextInvoker(operation.Invoker, context);
                }
            }
        }

        /// <summary>A reply with the object as JSON (Newtonsoft), the status and the CORS headers.</summary>
        private static Message CreateJsonReply(MessageVersion messageVersion, object result, HttpStatusCode status)
        {
            // The JSON text is handed to WCF's JSON writer as its XML reading, so the encoder writes it unchanged
            byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
            XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(json, XmlDictionaryReaderQuotas.Max);
            Message reply = Message.CreateMessage(messageVersion, null, reader);
            reply.Properties[WebBodyFormatMessageProperty.Name] = new WebBodyFormatMessageProperty(WebContentFormat.Json);
            var property = new HttpResponseMessageProperty { StatusCode = status };
            property.Headers[HttpResponseHeader.ContentType] = "application/json; charset=utf-8";
            property.Headers["Access-Control-Allow-Origin"] = "*";
            property.Headers["Access-Control-Allow-Methods"] = "GET, POST, PUT, DELETE, OPTIONS";
            property.Headers["Access-Control-Allow-Headers"] = "Content-Type, Accept, Authorization, X-Requested-With";
            property.Headers["Access-Control-Max-Age"] = "1728000";
            reply.Properties[HttpResponseMessageProperty.Name] = property;
            return reply;
        }

        /// <summary>An operation that fails answers HTTP 500 with its message as JSON.</summary>
        private class JsonErrorHandler : IErrorHandler
        {
            public bool HandleError(Exception error) => true;

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                fault = CreateJsonReply(version, new { success = false, message = error.Message }, HttpStatusCode.InternalServerError);
            }
        }

        private class JsonFormatter : IDispatchMessageFormatter
        {
            private readonly MethodInfo method;
            private readonly IDispatchMessageFormatter webFormatter;

            public JsonFormatter(MethodInfo method, IDispatchMessageFormatter webFormatter)
            {
                this.method = method;
                this.webFormatter = webFormatter;
            }

            public void DeserializeRequest(Message message, object[] parameters)
            {
                ParameterInfo[] infos = method.GetParameters();
                if (infos.Length == 0)
                    return;
                string body = null;
                if (message.GetType().GetProperty("Stream")?.GetValue(message) is Stream raw)
                {
                    // Mono hands the raw body over as a stream
                    using (var streamReader = new StreamReader(raw, Encoding.UTF8))
                        body = streamReader.ReadToEnd();
                }
                else if (!message.IsEmpty)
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
                if (result is Stream)
                    return webFormatter.SerializeReply(messageVersion, parameters, result);

                return CreateJsonReply(messageVersion, result, response.StatusCode);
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
