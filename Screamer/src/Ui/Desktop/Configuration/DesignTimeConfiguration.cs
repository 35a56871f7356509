using System.ComponentModel;
using System.Windows;

namespace Screamer.Ui.Desktop.Configuration;

public static class DesignTimeConfiguration
{
    /// <summary>
    /// True while a designer shows the views, which then use their designer models.
    /// </summary>
    public static bool IsInDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());
}
