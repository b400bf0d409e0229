/*
 * Contract for a chainable REST request builder. Each setter returns an IRestHttpRequest, so
 * headers, base URI, operation path, body and content type can be set in one expression. A Get,
 * Post, Put, Delete or Patch verb then sends the request, and the typed overloads deserialize the
 * response with Newtonsoft.Json using any converters passed in. CreateNewInstance supplies another
 * builder to configure.
 */
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;
using TraceApp.Model;

namespace TraceApp.DAL
{
	public interface IRestHttpRequest
	{
		IRestHttpRequest CreateNewInstance();
		IRestHttpRequest AddHeader(string name, string value);
		IRestHttpRequest AddAuthorizationHeader(string value);
		IRestHttpRequest SetServiceBaseUri(Uri serviceBaseUri);
		IRestHttpRequest SetOperationUri(string partialUri);
		/// <summary>
		/// Sends raw bytes, with the serialization type telling how they are encoded.
		/// </summary>
		IRestHttpRequest SetBody<T>(
			byte[] body,
			RestSerializationType serializationType);
		IRestHttpRequest SetBody<T>(
			T obj,
			RestSerializationType serializationType,
			JsonSerializerSettings serializer = null);
		IRestHttpRequest SetBody<T>(T obj);
		IRestHttpRequest SetBody(string content);
		IRestHttpRequest SetContentType(string contentType);
		T GetBody<T>();
		Task<string> GetAsync(CancellationToken? token = null);
		Task<TResult> GetAsync<TResult>(
			CancellationToken? token,
			params JsonConverter[] converters);
		Task<TResult> GetAsync<TResult>(
			params JsonConverter[] converters);
		Task DeleteAsync();
		Task PostAsync();
		Task<TResult> PostAsync<TResult>();
		Task<TResult> PostAsync<TResult>(params JsonConverter[] converters);
		/// <summary>
		/// The token comes first and may be null, so converters can still follow as params.
		/// </summary>
		Task<TResult> PostAsync<TResult>(
			CancellationToken? cancellationToken = null,
			params JsonConverter[] converters);
		Task<TResult> RetryPostAsync<TResult>(int retryCount, params JsonConverter[] converters);
		Task PutAsync();
		Task<TResult> PutAsync<TResult>();
		Task PatchAsync();
	}
}
