using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text;
using UnityEngine;

/// <summary>
/// Sends ServerManager's requests over HTTP with the device id in the "deviceId" header. The
/// callback gets the status code and body on the main thread in a later frame; a failed
/// connection answers 0, so the game plays offline.
/// </summary>
public class RequestManager : MonoBehaviourSingleton<RequestManager>
{
    private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

    private readonly ConcurrentQueue<Action> _callbacks = new ConcurrentQueue<Action>();

    public void Send(RequestMethod method, string url, Action<int, string> callback, string deviceId, string jsonBody)
    {
        var request = new HttpRequestMessage(method == RequestMethod.GET ? HttpMethod.Get : HttpMethod.Post, url);
        request.Headers.TryAddWithoutValidation("deviceId", deviceId);
        if (method == RequestMethod.POST)
        {
            request.Content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
        }

        SendAsync(request, callback);
    }

    private async void SendAsync(HttpRequestMessage request, Action<int, string> callback)
    {
        int statusCode;
        string body;
        try
        {
            using (var response = await Client.SendAsync(request).ConfigureAwait(false))
            {
                statusCode = (int) response.StatusCode;
                body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }
        catch (Exception e)
        {
            statusCode = 0;
            body = e.Message;
        }

        _callbacks.Enqueue(() => callback(statusCode, body));
    }

    private void Update()
    {
        while (_callbacks.TryDequeue(out var callback))
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
