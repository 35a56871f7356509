/*
 * Stores an active tab name, the list of open tabs, a single-instance flag, upgrade state and
 * window placement on top of DeviceSettings. Each field starts at a default, and after JSON
 * deserialization OnDeserialized puts those same defaults back for any reference member that came
 * back null.
 */
using System;
using System.Collections.Generic;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Ui.Configuration.Settings.LocalApp;

namespace Screamer.Core.Ui.Configuration.Settings;

public class LocalAppSettings : DeviceSettings
{
    private string activeTab = "Welcome";

    /// <summary>
    /// Starts as an empty array rather than null, so code reading OpenTabs can enumerate it without
    /// a null check.
    /// </summary>
    private IReadOnlyList<string> openTabs = Array.Empty<string>();

    /// <summary>
    /// Defaults to true, and as a bool it can never be null, so OnDeserialized has no reset for it.
    /// </summary>
    private bool singleInstance = true;

    private UpgradeState upgradeState = new();

    private WindowSettings windowSettings = new();

    public string ActiveTab
    {
        get => activeTab;
        set => activeTab = value;
    }

    public IReadOnlyList<string> OpenTabs
    {
        get => openTabs;
        set => openTabs = value;
    }

    public bool SingleInstance
    {
        get => singleInstance;
        set => singleInstance = value;
    }

    public UpgradeState Upgrades
    {
        get => upgradeState;
        set => upgradeState = value;
    }

    public WindowSettings Window
    {
        get => windowSettings;
        set => windowSettings = value;
    }

    /// <summary>
    /// Members missing from the stored JSON can come back null; each one is reset to the same
    /// default the field initializers use.
    /// </summary>
    public override void OnDeserialized()
    {
        // The base hook runs before the null checks below, so whatever handling DeviceSettings
        // does after deserialization is kept.
        base.OnDeserialized();

        if (ActiveTab is null)
        {
            ActiveTab = "Welcome";
        }

        if (OpenTabs is null)
        {
            OpenTabs = Array.Empty<string>();
        }

        if (Upgrades is null)
        {
            Upgrades = new UpgradeState();
        }

        if (Window is null)
        {
            Window = new WindowSettings();
        }
    }
}
