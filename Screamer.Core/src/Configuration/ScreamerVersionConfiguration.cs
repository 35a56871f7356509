using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.EnvironmentVariables;
using Microsoft.Extensions.Configuration.Memory;

namespace Screamer.Core.Configuration;

/// <summary>
/// The outside addresses the program calls, under their setting names. Each defaults to the
/// address the code names; an environment variable SCREAMER_&lt;name&gt; replaces it.
/// </summary>
public class ScreamerVersionConfiguration : ConfigurationRoot
{
	public const string ApiAddressKey = "ApiAddress";
	public const string LogServiceUrlKey = "FenvaniaLogServiceUrl";
	public const string PresetsVersionUriKey = "PresetsVersionUri";
	public const string PresetsUriKey = "PresetsUri";
	public const string AlbumArtSearchAddressKey = "AlbumArtSearchAddress";
	public const string UpgradeEndpointKey = "UpgradeEndpoint";

	public ScreamerVersionConfiguration()
		: base(new List<IConfigurationProvider>
		{
			new MemoryConfigurationProvider(new MemoryConfigurationSource
			{
				InitialData = new Dictionary<string, string?>
				{
					[ApiAddressKey] = ScreamerVersion.ApiAddress.ToString(),
					[LogServiceUrlKey] = ScreamerVersion.FenvaniaLogServiceUrl.ToString(),
				},
			}),
			new EnvironmentVariablesConfigurationProvider("SCREAMER_"),
		})
	{
	}
}
