// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity engine): a real HTTP GET through HttpClient that a coroutine waits on.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : System.IDisposable
	{
		static readonly HttpClient client = new HttpClient();

		readonly string url;

		HttpResponseMessage response;

		UnityWebRequest(string url)
		{
			this.url = url;
		}

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri);
		}

		public AsyncOperation Send()
		{
			return new AsyncOperation(Task.Run(async () =>
			{
				try
				{
					// A failed or timed-out request leaves response null with no error kept, while
					// Unity records an error text.
					response = await client.GetAsync(url);
				}
				catch (HttpRequestException)
				{
				}
				catch (TaskCanceledException)
				{
				}
			}));
		}

		public string GetResponseHeader(string name)
		{
			IEnumerable<string> values;
			if (response == null || !(response.Headers.TryGetValues(name, out values) || response.Content.Headers.TryGetValues(name, out values)))
				return null;
			return string.Join(", ", values);
		}

		public void Dispose()
		{
			response?.Dispose();
		}
	}
}
