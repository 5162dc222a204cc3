// Replacement for what .NET's <webHttp defaultBodyStyle="Wrapped" defaultOutgoingResponseFormat="Json"/>
// does and Mono's does not: Mono's <webHttp> takes no attributes, reads only the first body
// parameter, writes __type hints and dies on a fault. Registered in Web.config as <monoJson/>.
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text;
using System.Xml;
using log4net;
using Newtonsoft.Json.Linq;

namespace SelvaRia.PublicSafety.MobileResponder.Stubs
{
    public class JsonBehaviorExtension : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get { return typeof(JsonWebHttpBehavior); }
        }

        protected override object CreateBehavior()
        {
            return new JsonWebHttpBehavior();
        }
    }

    public class JsonWebHttpBehavior : WebHttpBehavior
    {
        public JsonWebHttpBehavior()
        {
            DefaultBodyStyle = WebMessageBodyStyle.Wrapped;
            DefaultOutgoingResponseFormat = WebMessageFormat.Json;
        }

        protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            var parts = operationDescription.Messages[0].Body.Parts;
            if (parts.Count == 1 && parts[0].Type == typeof(Stream))
            {
                return base.GetRequestDispatchFormatter(operationDescription, endpoint);
            }
            return new JsonFormatter(operationDescription);
        }

        protected override IDispatchMessageFormatter GetReplyDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            return new JsonFormatter(operationDescription);
        }

        protected override void AddServerErrorHandlers(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Clear();
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new JsonErrorHandler());
        }

        internal static Message CreateJsonMessage(MessageVersion version, JObject body, HttpStatusCode status = HttpStatusCode.OK)
        {
            var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(body.ToString(Newtonsoft.Json.Formatting.None)), XmlDictionaryReaderQuotas.Max);
            var message = Message.CreateMessage(version, null, reader);
            message.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            var response = new HttpResponseMessageProperty { StatusCode = status };
            response.Headers[HttpResponseHeader.ContentType] = "application/json; charset=utf-8";
            message.Properties[HttpResponseMessageProperty.Name] = response;
            return message;
        }
    }

    /// <summary>
    /// Reads a wrapped JSON body by parameter name and writes the wrapped result.
    /// </summary>
    public class JsonFormatter : IDispatchMessageFormatter
    {
        private readonly OperationDescription operation;

        public JsonFormatter(OperationDescription operation)
        {
            this.operation = operation;
        }

        /// <summary>
        /// Fills the parameters only from the wrapped JSON body, by part name; unlike .NET's
        /// WebHttpBehavior, which also binds UriTemplate variables and query-string values, a
        /// parameter that comes in the URI is left at its default (null or zero) here.
        /// </summary>
        public void DeserializeRequest(Message message, object[] parameters)
        {
            var body = new JObject();
            if (!message.IsEmpty)
            {
                var json = new MemoryStream();
                using (var writer = JsonReaderWriterFactory.CreateJsonWriter(json))
                {
                    writer.WriteNode(message.GetReaderAtBodyContents(), false);
                }
                body = JObject.Parse(Encoding.UTF8.GetString(json.ToArray()));
            }
            foreach (var part in operation.Messages[0].Body.Parts)
            {
                JToken value = body[part.Name];
                parameters[part.Index] = value == null || value.Type == JTokenType.Null
                    ? (part.Type.IsValueType ? Activator.CreateInstance(part.Type) : null)
                    : value.ToObject(part.Type);
            }
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            // Writes the result with Json.NET, so a DateTime comes out as an ISO 8601 string,
            // unlike .NET's webHttp, whose DataContractJsonSerializer writes it as
            // \/Date(milliseconds)\/.
            return JsonWebHttpBehavior.CreateJsonMessage(messageVersion, new JObject { { operation.Name + "Result", result == null ? JValue.CreateNull() : JToken.FromObject(result) } });
        }
    }

    /// <summary>
    /// Answers an exception in an operation with a JSON 500 that carries its message.
    /// </summary>
    public class JsonErrorHandler : IErrorHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool HandleError(Exception error)
        {
            logger.Error("Service operation failed", error);
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = JsonWebHttpBehavior.CreateJsonMessage(version, new JObject { { "Message", error.Message } }, HttpStatusCode.InternalServerError);
        }
    }
}
