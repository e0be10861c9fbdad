/*
 * Settable data for the health endpoint: the application's name, version and information text, a
 * numeric status and a list of buttons.
 */
using System.Collections.Generic;

namespace Tortevio.Microservices
{
    public class HealthCheckResponse : IHealthCheckResponse
    {
        public string ApplicationName { get; set; }

        public string ApplicationVersion { get; set; }

        public string ApplicationInfomation { get; set; }

        public int Status { get; set; }

        public List<HealthCheckButton> Buttons { get; set; }
    }
}
