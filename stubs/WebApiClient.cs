// Stand-in for WebApiClientCore: AddHttpApi<T>() gives a T whose [HttpPost(path)] methods post their
// [JsonContent] argument as JSON to the configured HttpHost, through IHttpClientFactory. Also the stand-in
// for the third-party system behind the plug-in's external API, which the example serves.
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using WebApiClientCore.Attributes;

namespace WebApiClientCore.Attributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public class HttpPostAttribute(string path) : Attribute
    {
        public string Path { get; } = path;
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class JsonContentAttribute : Attribute { }
}

namespace WebApiClientCore
{
    public class HttpApiOptions
    {
        public Uri? HttpHost { get; set; }
    }

    public record HttpApiBuilder(Microsoft.Extensions.DependencyInjection.IServiceCollection Services, string Name);

    public class HttpApiProxy : DispatchProxy
    {
        private HttpClient _client = null!;

        public static THttpApi For<THttpApi>(HttpClient client) where THttpApi : class
        {
            var api = Create<THttpApi, HttpApiProxy>();
            ((HttpApiProxy)(object)api)._client = client;
            return api;
        }

        /// <summary>
        /// This stub serves only methods marked HttpPost that have one JsonContent parameter and
        /// return Task of a result; WebApiClientCore also handles other verbs and attributes for
        /// query, header and path.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            var path = method!.GetCustomAttribute<HttpPostAttribute>()!.Path;
            var content = args![Array.FindIndex(method.GetParameters(), p => p.IsDefined(typeof(JsonContentAttribute)))];
            return typeof(HttpApiProxy).GetMethod(nameof(PostAsync), BindingFlags.NonPublic | BindingFlags.Instance)!
                .MakeGenericMethod(method.ReturnType.GetGenericArguments()[0]).Invoke(this, [path, content]);
        }

        private async Task<TResult?> PostAsync<TResult>(string path, object? content)
        {
            using var response = await _client.PostAsJsonAsync(path, content);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<TResult>();
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    using WebApiClientCore;

    public static class HttpApiExtensions
    {
        public static HttpApiBuilder AddHttpApi<THttpApi>(this IServiceCollection services) where THttpApi : class
        {
            var name = typeof(THttpApi).FullName!;
            services.AddHttpClient(name, (provider, client) => client.BaseAddress = provider.GetRequiredService<IOptionsMonitor<HttpApiOptions>>().Get(name).HttpHost);
            services.AddTransient(provider => HttpApiProxy.For<THttpApi>(provider.GetRequiredService<IHttpClientFactory>().CreateClient(name)));
            return new HttpApiBuilder(services, name);
        }

        public static HttpApiBuilder ConfigureHttpApi(this HttpApiBuilder builder, IConfiguration configuration)
        {
            builder.Services.Configure<HttpApiOptions>(builder.Name, configuration);
            return builder;
        }
    }
}

namespace Microsoft.AspNetCore.Builder
{
    public static class ThirdPartySystemEndpoints
    {
        /// <summary>The third-party system: it answers a created sample with a new Id.</summary>
        public static void MapThirdPartySystem(this IEndpointRouteBuilder endpoints) =>
            endpoints.MapPost("api/v1/warecmsutilityapi/sample", (JsonObject sample, ILoggerFactory loggerFactory) =>
            {
                sample["id"] = Guid.NewGuid();
                loggerFactory.CreateLogger("ThirdPartySystem").LogInformation("Third-party system created sample {Sample}", sample.ToJsonString());
                return sample;
            });
    }
}
