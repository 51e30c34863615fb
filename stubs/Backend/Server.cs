// Stand-in for the app's backend: the web server, the app's wire format (JSON by the
// [DataMember] names, Microsoft dates in requests, the session headers) and the dispatch of every
// endpoint under /api/{Name}. The endpoints themselves are State methods marked [Api], by area.
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using _WELVOTRO.MobileCommon;

namespace Backend
{
    /// <summary>
    /// Makes a State method the endpoint /api/{Name} (GET and POST); the name is the method's
    /// unless given. The method takes (Call, request) and returns a Response or an IResult; a
    /// byte[] request is the raw body; an empty body gives a new request object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ApiAttribute : Attribute
    {
        public ApiAttribute(string name = null) { Name = name; }
        public string Name { get; }
        public bool NoLogin { get; set; }
    }

    /// <summary>A refused request: answered with this result code and text.</summary>
    public class Refusal : Exception
    {
        public Refusal(string text, string code) : base(text) { Code = code; }
        public string Code { get; }
    }

    /// <summary>Who calls: the logged-in resident and the subject (the ward in agent mode).</summary>
    public class Call
    {
        public HttpContext Http;
        public string Login;
        public string Subject;
        public string Query(string name) => Http.Request.Query[name];
        public string BaseUrl => $"{Http.Request.Scheme}://{Http.Request.Host}";
    }

    public static class Server
    {
        /// <summary>Builds the server with its state seeded from the data file; the caller runs it.</summary>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var state = State.Load(Path.Combine(AppContext.BaseDirectory, "data.json"));
            builder.Services.AddSingleton(state);
            var app = builder.Build();
            foreach (var method in typeof(State).GetMethods())
            {
                var api = method.GetCustomAttribute<ApiAttribute>();
                if (api != null)
                    app.MapMethods("/api/" + (api.Name ?? method.Name), new[] { "GET", "POST" }, ctx => Dispatch(ctx, state, method, api));
            }
            state.MapIdentity(app);
            state.MapCheckout(app);
            state.MapVideo(app);
            // The web shell's start page: the web app itself can't be had here.
            app.MapGet("/aoweb/{**path}", () => Results.Content("<html><body><h1>Webbappen</h1><p>Webbappen finns inte i den här miljön.</p></body></html>", "text/html; charset=utf-8"));
            return app;
        }

        public static State GetState(this WebApplication app) => app.Services.GetRequiredService<State>();

        public static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json; charset=utf-8");

        static async Task Dispatch(HttpContext ctx, State state, MethodInfo method, ApiAttribute api)
        {
            var body = new MemoryStream();
            await ctx.Request.Body.CopyToAsync(body);
            var requestType = method.GetParameters()[1].ParameterType;
            object result;
            lock (state)
            {
                try
                {
                    var call = state.Identify(ctx, !api.NoLogin);
                    var request = requestType == typeof(byte[]) ? body.ToArray()
                        : body.Length == 0 ? (requestType == typeof(string) ? null : Activator.CreateInstance(requestType)) : JsonConvert.DeserializeObject(Encoding.UTF8.GetString(body.ToArray()), requestType);
                    result = method.Invoke(state, new[] { call, request });
                }
                catch (Exception ex)
                {
                    var refusal = (ex as TargetInvocationException)?.InnerException as Refusal ?? ex as Refusal
                        ?? new Refusal(((ex as TargetInvocationException)?.InnerException ?? ex).ToString(), "ServerInternalError");
                    var response = (Response)Activator.CreateInstance(typeof(Response).IsAssignableFrom(method.ReturnType) ? method.ReturnType : typeof(Response));
                    response.Result = new Result { ResultCode = refusal.Code, ResultText = refusal.Message };
                    result = response;
                }
                if (!(result is IResult))
                    result = Json(result);
            }
            await ((IResult)result).ExecuteAsync(ctx);
        }
    }
}
