/*
 * Builds and sends one HTTP request through a fluent API. The setters store the base address, a
 * relative operation path, headers, a content type and a body with its serialization kind. Each
 * verb method then creates an HttpClient over one static shared handler, serializes the body,
 * sends it, and maps a failed status to a typed exception. Set the base address and path, plus a
 * body for POST, PUT and PATCH, before calling a verb. Headers are cleared after every response,
 * so they last for one call, while a filled-in content type stays for later calls on the same
 * instance.
 */
using LanriVex.Extensions;
using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using TraceApp.DAL.RetryStrategies;
using TraceApp.Model;

namespace TraceApp.DAL
{
    public class RestHttpRequest : IRestHttpRequest
    {
        /// <summary>
        /// Empty until set; UpdateContentTypeIfNeeded fills it from the serialization kind before
        /// any call that sends a body.
        /// </summary>
        protected string _contentType;
        protected string _partialUri;
        protected Uri _serviceBaseUri;
        protected Dictionary<string, string> _headers;
        protected JsonSerializerSettings _jsonSettings;
        /// <summary>
        /// Holds the object to send, or the object decoded by the byte-array SetBody; _bodyType
        /// records T so GetBody can check it and XmlSerializer knows which type to build for.
        /// </summary>
        protected object _body;
        protected Type _bodyType;
        protected RestSerializationType _bodySerializationType;

        protected readonly ILoggerService _loggerService;

        // One handler for every client, so connections are pooled; cookies stay off, as with a
        // fresh handler per call, so none carry over between calls or users.
        private static readonly HttpClientHandler _sharedHandler = new HttpClientHandler { UseCookies = false };


        public RestHttpRequest(ILoggerService loggerService)
        {
            _contentType = string.Empty;
            _partialUri = string.Empty;
            // A placeholder absolute URI keeps the field non-null before SetServiceBaseUri; a real
            // base address is still needed for the relative path to resolve.
            _serviceBaseUri = new Uri("about:blank");
            _headers = new Dictionary<string, string>();

            _loggerService = loggerService ?? throw new ArgumentNullException(nameof(loggerService));
        }

        public IRestHttpRequest CreateNewInstance()
        {
            // Gives a fresh request that shares only the logger; headers, body and URIs start from
            // the constructor defaults.
            return new RestHttpRequest(_loggerService);
        }

        public IRestHttpRequest AddHeader(string name, string value)
        {
            _headers.AddOrReplace(name, value);

            return this;
        }

        public IRestHttpRequest AddAuthorizationHeader(string token)
        {
            return AddHeader("Authorization", token);
        }

        public IRestHttpRequest SetServiceBaseUri(Uri serviceBaseUri)
        {
            _serviceBaseUri = serviceBaseUri;

            return this;
        }

        public IRestHttpRequest SetOperationUri(string partialUri)
        {
            _partialUri = partialUri;

            return this;
        }

        /// <summary>
        /// Decodes the bytes into the stored body: XML through XmlSerializer for T, TEXT as a UTF-8
        /// string, and any other kind as JSON into T. The kind is kept, so a later send encodes the
        /// body again in the same format.
        /// </summary>
        public IRestHttpRequest SetBody<T>(Byte[] body, RestSerializationType serializationType)
        {
            _bodyType = typeof(T);
            _bodySerializationType = serializationType;

            switch (serializationType)
            {
                case RestSerializationType.XML:
                    _body = DeserializeXml<T>(body);
                    break;

                case RestSerializationType.TEXT:
                    _body = DeserializeText(body);
                    break;

                default:
                    _body = DeserializeJson<T>(body);
                    break;
            }

            return this;
        }

        public IRestHttpRequest SetBody<T>(T obj, RestSerializationType serializationType, JsonSerializerSettings serializerSettings = null)
        {
            _body = obj;
            _bodyType = typeof(T);
            _bodySerializationType = serializationType;
            _jsonSettings = serializerSettings;

            return this;
        }

        /// <summary>
        /// Keeps the serialization kind and JSON settings left by earlier calls; any kind other
        /// than XML or TEXT is sent as JSON.
        /// </summary>
        public IRestHttpRequest SetBody<T>(T obj)
        {
            _body = obj;
            _bodyType = typeof(T);

            return this;
        }

        public IRestHttpRequest SetBody(string content)
        {
            _body = content;
            _bodyType = typeof(string);
            _bodySerializationType = RestSerializationType.TEXT;

            return this;
        }

        public IRestHttpRequest SetContentType(string contentType)
        {
            _contentType = contentType;

            return this;
        }

        public T GetBody<T>()
        {
            // Returns the body only when T is exactly the type recorded by SetBody; a base or
            // derived type gets default(T) rather than a cast.
            if (typeof(T) == _bodyType)
                return (T)_body;

            return default(T);
        }

        /// <summary>
        /// Sends a GET for the relative path against the base address; the status is checked before
        /// the body is read, so a failed status throws instead of returning the error text.
        /// </summary>
        public async Task<string> GetAsync(CancellationToken? cancellationToken = null)
        {
            HttpClient httpClient = CreateHttpClient();

            LogInfo("GetAsync");

            // A null token uses the overload without cancellation; otherwise the send can be
            // cancelled through the token.
            HttpResponseMessage response = (cancellationToken != null)
                ? await httpClient.GetAsync(_partialUri, cancellationToken.Value).ConfigureAwait(false)
                : await httpClient.GetAsync(_partialUri).ConfigureAwait(false);

            CheckResponseStatus(response, _partialUri, "GET");

            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        public async Task<TResult> GetAsync<TResult>(params JsonConverter[] converters)
        {
            return await GetAsync<TResult>(null, converters);
        }

        public async Task<TResult> GetAsync<TResult>(CancellationToken? cancellationToken, params JsonConverter[] converters)
        {
            // The whole response text is read first and then deserialized with the given
            // converters, so a failed status throws before any JSON is parsed.
            return JsonConvert.DeserializeObject<TResult>(await GetAsync(cancellationToken).ConfigureAwait(false), converters);
        }

        public async Task DeleteAsync()
        {
            HttpClient httpClient = CreateHttpClient();

            LogInfo("DeleteAsync");

            HttpResponseMessage response = await httpClient.DeleteAsync(_partialUri).ConfigureAwait(false);

            CheckResponseStatus(response, _partialUri, "DELETE");
        }

        public async Task PostAsync()
        {
            // The content type must be filled before GetHttpContent, which passes it into the
            // StringContent it builds.
            UpdateContentTypeIfNeeded();

            HttpClient httpClient = CreateHttpClient();
            HttpContent content = GetHttpContent();

            LogInfo("PostAsync");

            HttpResponseMessage response = await httpClient.PostAsync(_partialUri, content).ConfigureAwait(false);

            CheckResponseStatus(response, _partialUri, "POST");
        }

        public async Task<TResult> PostAsync<TResult>()
        {
            UpdateContentTypeIfNeeded();

            HttpClient httpClient = CreateHttpClient();
            HttpContent content = GetHttpContent();

            LogInfo("PostAsync");

            HttpResponseMessage response = await httpClient.PostAsync(_partialUri, content).ConfigureAwait(false);

            CheckResponseStatus(response, _partialUri, "POST");

            return JsonConvert.DeserializeObject<TResult>(await response.Content.ReadAsStringAsync());
        }


        public Task<TResult> RetryPostAsync<TResult>(Int32 retryCount, params JsonConverter[] converters)
        {
            // Copies the headers now because CheckResponseStatus clears _headers on every
            // response, including the failing one that triggers a retry. Each attempt restores the
            // copy, so a retried POST still carries its Authorization and other headers.
            Dictionary<string, string> headers = new Dictionary<string, string>(_headers);

            // RetryPolicy runs the delegate again whenever InternalErrorStrategy judges the thrown
            // exception transient, at most retryCount times after the first attempt.
            return new RetryPolicy(new InternalErrorStrategy(), retryCount).ExecuteAsync(async () =>
            {
                _headers = new Dictionary<string, string>(headers);
                return await PostAsync<TResult>(converters);
            });
        }

        public async Task PutAsync()
        {
            UpdateContentTypeIfNeeded();

            HttpClient httpClient = CreateHttpClient();
            HttpContent content = GetHttpContent();

            LogInfo("PutAsync");

            HttpResponseMessage response = await httpClient.PutAsync(_partialUri, content).ConfigureAwait(false);

            CheckResponseStatus(response, _partialUri, "PUT");
        }

        public async Task<TResult> PutAsync<TResult>()
        {
            UpdateContentTypeIfNeeded();

            HttpClient httpClient = CreateHttpClient();
            HttpContent content = GetHttpContent();

            LogInfo("PutAsync");

            HttpResponseMessage response = await httpClient.PutAsync(_partialUri, content).ConfigureAwait(false);

            CheckResponseStatus(response, _partialUri, "PUT");

            return JsonConvert.DeserializeObject<TResult>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }

        public async Task<TResult> PostAsync<TResult>(params JsonConverter[] converters)
        {
            return await PostAsync<TResult>(null, converters);
        }

        /// <summary>
        /// The converter-taking POST overloads end here: the token, if given, cancels the send, and
        /// the converters apply only to reading the response.
        /// </summary>
        public async Task<TResult> PostAsync<TResult>(CancellationToken? token, JsonConverter[] converters)
        {
            UpdateContentTypeIfNeeded();

            HttpClient httpClient = CreateHttpClient();
            HttpContent content = GetHttpContent();

            LogInfo("PostAsync");

            HttpResponseMessage response = (token == null)
                ? await httpClient.PostAsync(_partialUri, content).ConfigureAwait(false)
                : await httpClient.PostAsync(_partialUri, content, token.Value).ConfigureAwait(false);

            CheckResponseStatus(response, _partialUri, "POST");

            return JsonConvert.DeserializeObject<TResult>(await response.Content.ReadAsStringAsync(), converters);
        }

        public async Task PatchAsync()
        {
            UpdateContentTypeIfNeeded();

            HttpClient httpClient = CreateHttpClient();
            HttpContent content = GetHttpContent();
            // PATCH is sent as an explicit HttpRequestMessage through SendAsync, with the same
            // relative path and content as the other verbs.
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod("PATCH"), _partialUri) { Content = content };

            LogInfo("PatchAsync");

            HttpResponseMessage response = await httpClient.SendAsync(message).ConfigureAwait(false);

            CheckResponseStatus(response, _partialUri, "PATCH");
        }

        /// <summary>
        /// Clears the headers first, so they are gone after success and failure alike and must be
        /// added again before this instance sends another request. A status outside 200-299 reads
        /// the response body synchronously as the error message and throws: 401 gives
        /// UnauthorizedException, 500 InternalServerException, 304 DataNotModifiedException, and
        /// any other code, such as 404, a NetWorkException carrying that number.
        /// </summary>
        protected virtual void CheckResponseStatus(HttpResponseMessage response, string operation, string verb)
        {
            _headers.Clear();

            if (!response.IsSuccessStatusCode)
            {
                var jsonMessage = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                switch (response.StatusCode)
                {
                    case (HttpStatusCode.Unauthorized): throw new UnauthorizedException(operation, verb, response.ReasonPhrase, jsonMessage);
                    case (HttpStatusCode.InternalServerError): throw new InternalServerException(operation, verb, response.ReasonPhrase, jsonMessage);
                    case (HttpStatusCode.NotModified): throw new DataNotModifiedException(operation, verb, response.ReasonPhrase, jsonMessage);
                    default: throw new NetWorkException(operation, verb, (Int32)response.StatusCode, response.ReasonPhrase, jsonMessage);
                }
            }
        }

        private HttpContent GetHttpContent()
        {
            // The serialization kind picks the encoder; any kind other than XML or TEXT goes to
            // JSON, matching the default branch in UpdateContentTypeIfNeeded.
            switch (_bodySerializationType)
            {
                case RestSerializationType.XML:
                    return SerializeXml(_body, _bodyType, _contentType);

                case RestSerializationType.TEXT:
                    return SerializeText(_body, _contentType);

                default:
                    return SerializeJson(_body, _contentType);
            }
        }

        private HttpClient CreateHttpClient()
        {
            // Passing false keeps the shared handler alive when this client is disposed; the
            // client itself is made per call, so its base address and default headers come from
            // this instance only.
            HttpClient httpClient = new HttpClient(_sharedHandler, false)
            {
                BaseAddress = _serviceBaseUri,
                // Increase the Timeout
                Timeout = TimeSpan.FromMinutes(2)
            };

            // HttpRequestHeaders.Add validates each header and rejects content headers such as
            // Content-Type, which comes from the content built by GetHttpContent instead.
            foreach (KeyValuePair<string, string> header in _headers)
                httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);

            return httpClient;
        }

        private string DeserializeText(byte[] body)
        {
            // ASCIIEncoding.UTF8 is the inherited Encoding.UTF8, so the bytes decode as UTF-8, not
            // ASCII.
            return ASCIIEncoding.UTF8.GetString(body, 0, body.Length);
        }

        private T DeserializeJson<T>(byte[] body)
        {
            return JsonConvert.DeserializeObject<T>(ASCIIEncoding.UTF8.GetString(body, 0, body.Length));
        }

        private T DeserializeXml<T>(byte[] body)
        {
            T rv = default(T);

            // An XmlSerializer built for T reads the whole byte array; malformed XML throws rather
            // than yielding default(T).
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            using (MemoryStream ms = new MemoryStream(body))
            {
                rv = (T)serializer.Deserialize(ms);
            }

            return rv;
        }

        private HttpContent SerializeXml(object body, Type bodyType, string contentType)
        {
            HttpContent content;

            // Both the body and its recorded type are required, since the serializer is built from
            // bodyType rather than from the object.
            if (body != null && bodyType != null)
            {
                var serializer = new XmlSerializer(bodyType);

                using (var stringWriter = new StringWriter())
                {
                    serializer.Serialize(stringWriter, body);
                    content = new StringContent(stringWriter.ToString(), ASCIIEncoding.UTF8, contentType);
                }
            }
            else
            {
                throw new InvalidOperationException("Cannot serialize null value");
            }

            return content;
        }

        private HttpContent SerializeJson(object body, string contentType)
        {
            if (body != null)
            {
                // Custom settings apply only when the options-taking SetBody supplied them;
                // otherwise the plain SerializeObject overload is used.
                if (_jsonSettings == null)
                    return new StringContent(JsonConvert.SerializeObject(body), ASCIIEncoding.UTF8, contentType);
                else
                    return new StringContent(JsonConvert.SerializeObject(body, _jsonSettings), ASCIIEncoding.UTF8, contentType);
            }
            else
            {
                throw new InvalidOperationException("Cannot serialize null value");
            }
        }

        private HttpContent SerializeText(object body, string contentType)
        {
            if (body != null)
            {
                // A string body is sent unchanged; any other object is sent as its ToString text.
                if (body is string)
                    return new StringContent(body as string, ASCIIEncoding.UTF8, contentType);
                else
                    return new StringContent(body.ToString(), ASCIIEncoding.UTF8, contentType);
            }
            else
            {
                throw new InvalidOperationException("Cannot serialize null value");
            }
        }

        private void UpdateContentTypeIfNeeded()
        {
            // Only an empty content type is replaced, so a value from SetContentType wins; XML
            // defaults to application/xml, TEXT to application/octet-stream and any other kind to
            // application/json.
            if (String.IsNullOrEmpty(_contentType))
            {
                switch (_bodySerializationType)
                {
                    case RestSerializationType.XML:
                        _contentType = "application/xml";
                        break;

                    case RestSerializationType.TEXT:
                        _contentType = "application/octet-stream";
                        break;

                    default:
                        _contentType = "application/json";
                        break;
                }
            }
        }

        private void LogInfo(string operation)
        {
            // Logs the full address by joining the base URI's path with the relative path; a base
            // path of "/" and the path api/v1/x give "/api/v1/x" through Path.Combine. Nothing is
            // logged when the base URI is null.
            if (_serviceBaseUri != null)
            {
                UriBuilder builder = new UriBuilder(_serviceBaseUri);

                if (String.IsNullOrEmpty(builder.Path))
                {
                    builder.Path = _partialUri;
                }
                else
                {
                    builder.Path = System.IO.Path.Combine(builder.Path, _partialUri);
                }

                _loggerService.TraceInfo("Operation {0} => {1}", operation, builder.ToString());
            }
        }
    }
}
