/*
 * Tab kinds and a contract for showing and closing tabs, tracking the active tab and the open tab
 * list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.Tabs
{
  public enum TabType
	{
    /// <summary>
    /// Unknown is the first member and so the default value of TabType.
    /// </summary>
    Unknown,

    About,

    AddStation,

    EditStation,

    Licenses,

    Log,

    Settings,

    Stations,

    Welcome
  }

  public interface ITabModel
  {
    #region Public Methods

    Task CloseActiveTab();

    Task CloseTab(Tab tab);

    Task ShowTab(Tab tab);

    #endregion

    #region Public Properties

    Tab ActiveTab { get; }

    IReadOnlyList<Tab> OpenTabs { get; }

    IObservable<IEvent> WhenUpdated { get; }

    #endregion
  }
}
