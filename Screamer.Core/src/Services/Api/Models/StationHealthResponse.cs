/*
 * Declares an empty record for a station health API response.
 */
namespace Screamer.Core.Services.Api.Models
{
    public record StationHealthResponse
    {
    }
}
