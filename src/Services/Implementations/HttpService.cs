/*
 * Wraps HttpClient for GET, POST-as-JSON, HEAD and whole-file downloads, and reads common headers
 * from the results. GetClient supplies the client for the GET and POST methods, either from the
 * request's ClientGetter or newly created. Request headers are then added to that client's default
 * headers. DownloadFileAsync and GetResponseAsync instead build a disposable client with cookie
 * handling switched off and attach a hand-built Cookie header. GetHeadersAsync flattens a HEAD
 * response to one value per header, and GetContentType, GetContentLength and GetContentDisposition
 * read from such dictionaries. Some methods log exceptions and return null, while the GET and POST
 * methods let client exceptions propagate.
 */
using System.Net;
using System.Net.Http.Handlers;
using System.Net.Http.Headers;
using Microsoft.Extensions.Logging;
using Gartetro.Native.NativeLogger;
using Gartetro.Native.Services.Interfaces;
using Gartetro.Native.Utilities.HttpUtilities;

namespace Gartetro.Native.Services.Implementations;

public sealed class HttpService : IHttpService
{
	private readonly ILogger<ApplicationLog> _logger;

	public HttpService(ILogger<ApplicationLog> logger)
	{
		_logger = logger;
	}

	public static HttpValueCollection ParseQueryString(string query)
	{
		ArgumentNullException.ThrowIfNull(query);
		// Null input throws. One leading '?' is stripped, so "?a=1&b=2" becomes "a=1&b=2", and the
		// rest is treated as already URL-encoded.
		return new HttpValueCollection(query.Length > 0 && query[0] is '?' ? query[1..] : query, isEncoded: true);
	}

	public Uri ConvertToUri(string url)
	{
		try
		{
			// Any failure yields null after logging, for example a relative string such as "foo"
			// that the Uri constructor rejects.
			return new Uri(url);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Failed to convert string to Uri");
		}

		return null;
	}

	public async Task<HttpUtilityResponse> DownloadFileAsync(string url, Dictionary<string, string> cookies = null)
	{
		using ProgressMessageHandler handler = new ProgressMessageHandler(
			new HttpClientHandler
			{
				UseCookies = false
			}
		);

		using HttpClient client = new HttpClient(handler);
		
		HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);

		// A null or empty dictionary skips the header entirely.
		if (cookies?.Keys.Count > 0)
		{
			string cookie = "";

			foreach (var item in cookies)
			{
				cookie += $" {item.Key}={item.Value};";
			}

			// Trace for {a:1, b:2}: the loop gives " a=1; b=2;", removing the first character
			// gives "a=1; b=2;", and removing the last gives "a=1; b=2".
			cookie = cookie.Remove(0, 1);
			cookie = cookie.Remove(cookie.Length - 1, 1);

			request.Headers.Add("Cookie", cookie);
		}
		
		try
		{
			HttpResponseMessage response = await client.SendAsync(request);

			// Only an exact 200 returns content. Other statuses, including other 2xx codes, fall
			// through to null, as do logged exceptions.
			if (response?.Content is not null)
			{
				if (response?.StatusCode is HttpStatusCode.OK)
				{
					return new HttpUtilityResponse
					{
						ContentAsBytes = await response.Content.ReadAsByteArrayAsync(),
						ContentHeaders = response.Content.Headers
					};
				}
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "");
		}

		return null;
	}
	
	/// <summary>
	/// Same as the three-argument overload, with the status code discarded.
	/// </summary>
	public T Get<T>(Uri uri, HttpUtilityRequest request) =>
		Get<T>(uri, request, out int _);

	public async Task<T> GetAsync<T>(Uri uri, HttpUtilityRequest request)
	{
		// GetClient is called without the request here, so a ClientGetter on the request is
		// ignored, unlike in the POST methods.
		HttpClient client = GetClient();

		if (request is not null)
		{
			if (request.Headers?.Count > 0)
			{
				foreach (var item in request.Headers)
				{
					client.DefaultRequestHeaders.TryAddWithoutValidation(item.Key, item.Value);
				}
			}
		}
		
		HttpResponseMessage response = await client.GetAsync(uri);

		// A non-success status returns default(T), and the caller cannot tell it apart from an
		// empty body.
		if (response.IsSuccessStatusCode)
		{
			return await response.Content.ReadAsAsync<T>();
		}

		return default;
	}

	public T Get<T>(Uri uri, HttpUtilityRequest request, out int statusCode)
	{
		HttpClient client = GetClient();

		if (request is not null)
		{
			if (request.Headers?.Count > 0)
			{
				foreach (var item in request.Headers)
				{
					client.DefaultRequestHeaders.TryAddWithoutValidation(item.Key, item.Value);
				}
			}
		}
		
		// Blocks on the task. The status is recorded before the success check, so callers also see
		// codes such as 404.
		HttpResponseMessage response = client.GetAsync(uri).Result;

		statusCode = (int)response.StatusCode;

		if (response.IsSuccessStatusCode)
		{
			return response.Content.ReadAsAsync<T>().Result;
		}
		
		return default;
	}
	
	public T PostAsJson<T>(Uri uri, HttpUtilityRequest request, object content = null)
	{
		// Headers are added to the client's default headers, so they remain on whatever client
		// ClientGetter returns.
		HttpClient client = GetClient(request);
		
		if (request is not null)
		{
			if (request.Headers?.Count > 0)
			{
				foreach (var item in request.Headers)
				{
					client.DefaultRequestHeaders.TryAddWithoutValidation(item.Key, item.Value);
				}
			}
		}
		
		_logger.LogDebug("HttpService.PostAsJson ... Start Sending");
		// With content left null, JSON null is posted as the body.
		HttpResponseMessage response = client.PostAsJsonAsync(uri, content).Result;
		_logger.LogDebug("HttpService.PostAsJson ... Done Sending == {status}", response.StatusCode);

		if (response.IsSuccessStatusCode)
		{
			return response.Content.ReadAsAsync<T>().Result;
		}
		
		return default;
	}

	public async Task<T> PostAsJsonAsync<T>(Uri uri, HttpUtilityRequest request, object content = null)
	{
		HttpClient client = GetClient(request);
		
		if (request is not null)
		{
			if (request.Headers?.Count > 0)
			{
				foreach (var item in request.Headers)
				{
					client.DefaultRequestHeaders.TryAddWithoutValidation(item.Key, item.Value);
				}
			}
		}
		
		_logger.LogDebug("HttpService.PostAsJsonAsync ... Start Sending");
		HttpResponseMessage response = await client.PostAsJsonAsync(uri, content);
		_logger.LogDebug("HttpService.PostAsJsonAsync ... Done Sending == {status}", response.StatusCode);
		if (response.IsSuccessStatusCode)
		{
			return await response.Content.ReadAsAsync<T>();
		}
		
		return default;
	}

	public async Task<Dictionary<string, string>> GetHeadersAsync(Uri uri, HttpUtilityRequest request)
	{
		Dictionary<string, string> headers = new();

		// Uses a HEAD request, so only headers are expected back.
		HttpResponseMessage response = await GetResponseAsync(uri, HttpMethod.Head, request);

		if (response.IsSuccessStatusCode)
		{
			// Response and content headers are merged, and only the first value of each is kept. A
			// non-success status returns an empty dictionary.
			foreach (var item in response.Headers.Concat(response.Content.Headers))
			{
				headers.Add(item.Key, item.Value?.FirstOrDefault());
			}
		}

		return headers;
	}

	#region Stuff

	/// <summary>
	/// Each overload copies its headers into the multi-value dictionary form and delegates to the
	/// last overload.
	/// </summary>
	public HttpUtilityContentDisposition GetContentDisposition(HttpResponseHeaders headers)
	{
		Dictionary<string, IEnumerable<string>> dictionary = new();

		foreach (var item in headers)
		{
			dictionary.Add(item.Key, item.Value);
		}
		
		return GetContentDisposition(dictionary);
	}

	public HttpUtilityContentDisposition GetContentDisposition(HttpContentHeaders headers)
	{
		Dictionary<string, IEnumerable<string>> dictionary = new();

		foreach (var item in headers)
		{
			dictionary.Add(item.Key, item.Value);
		}
		
		return GetContentDisposition(dictionary);
	}

	public HttpUtilityContentDisposition GetContentDisposition(Dictionary<string, string> headers)
	{
		Dictionary<string, IEnumerable<string>> dictionary = new();
		
		foreach (var item in headers)
		{
			dictionary.Add(item.Key, [item.Value]);
		}
		
		return GetContentDisposition(dictionary);
	}

	public HttpUtilityContentDisposition GetContentDisposition(Dictionary<string, IEnumerable<string>> headers)
	{
		try
		{
			// The lookup uses the dictionary's own comparer, which is case-sensitive for the
			// dictionaries built above.
			if (headers?.ContainsKey("Content-Disposition") == true)
			{
				foreach (var item in headers["Content-Disposition"])
				{
					ContentDispositionHeaderValue c = ContentDispositionHeaderValue.Parse(item);

					// The first value with a disposition type or a file name wins. A malformed
					// value throws during Parse, is logged, and gives null.
					if (c?.DispositionType?.Length > 0 || c?.FileName?.Length > 0)
					{
						return new HttpUtilityContentDisposition
						{
							FileName = c.FileName,
							DispositionType = c.DispositionType
						};
					}
				}
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "failed to get Content-Disposition headers");
		}

		return null;
	}

	public string GetContentType(Dictionary<string, string> headers)
	{
		try
		{
			if (headers?.ContainsKey("Content-Type") == true)
			{
				return headers["Content-Type"];
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "failed to get Content-Type headers");
		}

		return null;
	}

	public long? GetContentLength(Dictionary<string, string> headers)
	{
		try
		{
			if (headers?.ContainsKey("Content-Length") == true)
			{
				// "1024" gives 1024. A non-numeric value is logged and null is returned, since
				// default of long? is null.
				return Convert.ToInt64(headers["Content-Length"]);
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "failed to get Content-Length headers");
		}

		return default;
	}
	#endregion

	#region Helpers
	/// <summary>
	/// The client and handler are disposed when this method returns. SendAsync's default completion
	/// buffers the body before that happens.
	/// </summary>
	private static async Task<HttpResponseMessage> GetResponseAsync(
		Uri uri,
		HttpMethod method,
		HttpUtilityRequest request
	)
	{
		using ProgressMessageHandler handler = new ProgressMessageHandler(
			new HttpClientHandler
			{
				UseCookies = false
			}
		);

		using HttpClient client = new HttpClient(handler);
		
		HttpRequestMessage hrm = new HttpRequestMessage(method, uri)
		{
			Content = null
		};

		if (request is not null)
		{
			if (request.Headers?.Count > 0)
			{
				foreach (var item in request.Headers)
				{
					// Request headers go on the client defaults, while cookies go on the message
					// itself.
					client.DefaultRequestHeaders.TryAddWithoutValidation(item.Key, item.Value);
				}
			}
			
			if (request?.Cookies?.Keys.Count > 0)
			{
				string cookie = "";
							
				foreach (var item in request.Cookies)
				{
					cookie += $" {item.Key}={item.Value};";
				}

				cookie			= cookie.Remove(0, 1);
				cookie			= cookie.Remove(cookie.Length - 1, 1);

				hrm.Headers.Add("Cookie", cookie);
			}
		}
		
		return await client.SendAsync(hrm);
	}
	#region Client
	private static HttpClient GetClient(HttpUtilityRequest request = null)
	{
		// A supplied ClientGetter takes precedence, and its client is used as returned.
		if (request?.ClientGetter is not null)
		{
			return request.ClientGetter.Invoke();
		}
		
		// With no base address, callers must pass absolute URIs.
		HttpClient client = new HttpClient
		{
			BaseAddress = null
		};
		
		client.DefaultRequestHeaders.Clear();
		
		return client;
	}
	#endregion
	#endregion
}
