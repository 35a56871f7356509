/*
 * Holds per-device application state: the active and open tabs, the single-instance flag, the
 * upgrade check record and the window placement. Every field starts with a non-null default, and
 * OnDeserialized restores those defaults when the loaded data left a property null.
 */
using Screamer.Core.Configuration.Settings;
using Screamer.Windows.Core.Configuration.Settings.LocalApp;

namespace Screamer.Windows.Core.Configuration.Settings;

public class LocalAppSettings : DeviceSettings
{
	private string _activeTab = "";
	private IReadOnlyList<string> _openTabs = Array.Empty<string>();
	private bool _singleInstance = true;
	private UpgradeState _upgrades = new();
	private WindowSettings _window = new();

	public string ActiveTab { get => _activeTab; set => _activeTab = value; }
	public IReadOnlyList<string> OpenTabs { get => _openTabs; set => _openTabs = value; }
	public bool SingleInstance { get => _singleInstance; set => _singleInstance = value; }
	public UpgradeState Upgrades { get => _upgrades; set => _upgrades = value; }
	public WindowSettings Window { get => _window; set => _window = value; }

	public override void OnDeserialized()
	{
		// The base handling runs first and the null repairs after it, so later code can rely on
		// non-null tab, upgrade and window values.
		base.OnDeserialized();

		ActiveTab ??= "";
		OpenTabs ??= Array.Empty<string>();
		Upgrades ??= new();
		Window ??= new();
	}
}
