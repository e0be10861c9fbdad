/*
 * Declares the data a health-check reply carries: application name, version, information text, an
 * integer status and buttons.
 */
using System.Collections.Generic;

namespace Tortevio.Microservices
{
    public interface IHealthCheckResponse
    {
        string ApplicationName { get; set; }

        string ApplicationVersion { get; set; }

        string ApplicationInfomation { get; set; }

        int Status { get; set; }

        List<HealthCheckButton> Buttons {  get; set; }
    }
}
