/*
 * An empty type, listed through HealthCheckResponse's Buttons property.
 */
namespace Tortevio.Microservices
{
    public class HealthCheckButton
    {
    }
}
