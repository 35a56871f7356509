/*
 * Holds per-device settings persisted as JSON: saved application state, application version,
 * network settings, output device and the last presets update check.
 */
using System;
using System.Text.Json.Serialization;
using Screamer.Core.Configuration.Settings.Device;

namespace Screamer.Core.Configuration.Settings
{
	public class DeviceSettings : IJsonOnDeserialized
	{
		public DeviceSettings() { }

		public virtual void OnDeserialized()
		{
			// Properties written as null in JSON bypass the initializers, so they are replaced
			// with defaults here.
			if (ApplicationState is null)
				ApplicationState = new ApplicationState();
			if (Network is null)
				Network = new NetworkSettings();
		}

		public ApplicationState? ApplicationState { get; set; } = new ApplicationState();

		public Version? ApplicationVersion { get; set; } = ScreamerVersion.Version;

		public NetworkSettings? Network { get; set; } = new NetworkSettings();

		public string? OutputDeviceId { get; set; }

		public DateTime? LastPresetsUpdateCheck { get; set; }
	}
}
