using System;
using System.Collections;
using System.Net.Http;
using System.Threading.Tasks;

/// <summary>
/// One HTTP request; Send() is yielded in a coroutine and ends when the request has.
/// </summary>
public class HttpRequest : IDisposable
{
    public enum RequestMethod
    {
        GET,
    }

    private readonly HttpClient _client;
    private readonly HttpRequestMessage _message;

    public HttpRequest(string url, RequestMethod method, byte[] data, int timeoutSeconds)
    {
        _client = new HttpClient { Timeout = TimeSpan.FromSeconds(timeoutSeconds) };
        _message = new HttpRequestMessage(new HttpMethod(method.ToString()), url);
        if (data != null)
        {
            _message.Content = new ByteArrayContent(data);
        }
    }

    public bool Success { get; private set; }

    /// <summary>
    /// The body's bytes, once the request has succeeded.
    /// </summary>
    public byte[] Data { get; private set; }

    public IEnumerator Send()
    {
        Task<HttpResponseMessage> task = _client.SendAsync(_message);
        while (!task.IsCompleted)
        {
            yield return null;
        }
        if (task.Status == TaskStatus.RanToCompletion && task.Result.IsSuccessStatusCode)
        {
            Data = task.Result.Content.ReadAsByteArrayAsync().Result;
            Success = true;
        }
    }

    public void Dispose()
    {
        _message.Dispose();
        _client.Dispose();
    }
}
