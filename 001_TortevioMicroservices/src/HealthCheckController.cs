/*
 * Answers GET /health with the IHealthCheckResponse that dependency injection supplies, written as
 * JSON. The controller keeps no state of its own beyond that injected object.
 */
using Microsoft.AspNetCore.Mvc;

namespace Tortevio.Microservices
{
    /// <summary>
    /// Serves the health report that HostBuilder registers.
    /// </summary>
    public class HealthCheckController : Controller
    {
        private readonly IHealthCheckResponse _healthCheckResponse;

        /// <summary>
        /// The report arrives through the constructor, so it must be registered as a service.
        /// </summary>
        public HealthCheckController(IHealthCheckResponse healthCheckResponse)
        {
            _healthCheckResponse = healthCheckResponse;
        }

        [HttpGet]
        [Route("health")]
        public IActionResult Get()
        {
            return Json(_healthCheckResponse);
        }
    }
}
