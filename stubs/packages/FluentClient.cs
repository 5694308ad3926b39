// Stand-in for the NuGet package Pathoschild.Http.FluentClient, which is not served here: the
// members the program calls (new FluentClient(base), GetAsync, PostAsync, awaiting a request,
// AsString, BaseClient), handing on to HttpClient. As with the package, a reply with a non-success
// status throws.
using System.Runtime.CompilerServices;

namespace Pathoschild.Http.Client
{
    public class FluentClient
    {
        public HttpClient BaseClient { get; }

        public FluentClient(string baseUri)
        {
            BaseClient = new HttpClient { BaseAddress = new Uri(baseUri) };
        }

        public IRequest GetAsync(string resource) => new Request(BaseClient, new HttpRequestMessage(HttpMethod.Get, resource));

        public IRequest PostAsync(string resource, HttpContent body) => new Request(BaseClient, new HttpRequestMessage(HttpMethod.Post, resource) { Content = body });
    }

    public interface IRequest
    {
        TaskAwaiter<IResponse> GetAwaiter();
        Task<string> AsString();
    }

    public interface IResponse
    {
        Task<string> AsString();
    }

    internal class Request : IRequest
    {
        private readonly Lazy<Task<IResponse>> _send;

        public Request(HttpClient client, HttpRequestMessage message)
        {
            _send = new Lazy<Task<IResponse>>(async () =>
            {
                var reply = await client.SendAsync(message);
                if (!reply.IsSuccessStatusCode)
                    throw new HttpRequestException($"The remote server returned {(int)reply.StatusCode}: {await reply.Content.ReadAsStringAsync()}", null, reply.StatusCode);
                return new Response(reply);
            });
        }

        public TaskAwaiter<IResponse> GetAwaiter() => _send.Value.GetAwaiter();

        public async Task<string> AsString() => await (await _send.Value).AsString();
    }

    internal class Response(HttpResponseMessage message) : IResponse
    {
        public Task<string> AsString() => message.Content.ReadAsStringAsync();
    }
}
