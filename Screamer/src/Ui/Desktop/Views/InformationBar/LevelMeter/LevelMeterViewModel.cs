/*
 * Holds the level meter's Background brush, which the constructor sets to black in the designer
 * and to transparent at run time.
 */
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Screamer.Ui.Desktop.Configuration;

namespace Screamer.Ui.Desktop.Views.InformationBar.LevelMeter;

public class LevelMeterViewModel : ObservableObject
{
    #region Properties

    public Brush Background { get; set; }

    #endregion

    #region Constructors

    public
    LevelMeterViewModel()
    {
        this.Background = DesignTimeConfiguration.IsInDesignMode ? Brushes.Black : Brushes.Transparent;
    }

    #endregion
}
