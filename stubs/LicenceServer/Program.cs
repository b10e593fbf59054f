// Stand-in of the plug-in maker's licence server: it answers every request with a refusal
// (HTTP 403 and {"Success":false,"Error":"..."}). Start: dotnet run --project stubs/LicenceServer -- --urls http://127.0.0.1:5001
namespace LicenceServerStandIn
{
    public static class LicenceServer
    {
        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.Create(args);
            app.MapFallback(() => Results.Json(new { Success = false, Error = "The licence server refuses this request." },
                new System.Text.Json.JsonSerializerOptions(), statusCode: StatusCodes.Status403Forbidden));
            return app;
        }
    }
}
