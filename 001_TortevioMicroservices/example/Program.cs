/*
 * A minimal web service with one GET endpoint at api/hello. The endpoint returns a JSON greeting,
 * and the name defaults to world when the query leaves it out. HostBuilder hosts the service with
 * a given OpenAPI document route.
 */
using Microsoft.AspNetCore.Mvc;

namespace Tortevio.Microservices.Example
{
    public class HelloController : Controller
    {
        [HttpGet]
        [Route("api/hello")]
        public IActionResult Hello(string name = "world")
        {
            return Json(new { Message = "Hello, " + name });
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            // BuildAndRun keeps running until the application is stopped, as the host test's
            // thread join expects.
            new HostBuilder(args)
            {
                OpenAPIUIRoute = "/api/docs/v1/openapi.json"
            }.BuildAndRun();
        }
    }
}
