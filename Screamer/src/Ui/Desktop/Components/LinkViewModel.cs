/*
 * Backs a clickable link whose text is recomputed on each read and whose command either opens a
 * URL through a system browser or runs a given action. The URL-only constructor shows the URL's
 * original string as text, and LinkChanged tells bindings to re-read Text.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Screamer.Core.Configuration;
using Screamer.Core.Ui.Services.SystemServices;

namespace Screamer.Ui.Desktop.Components {
  public class LinkViewModel : ObservableObject {
    private readonly Func<string> getText;

    public LinkViewModel() : this(new DesignerSystemBrowser(), () => ScreamerVersion.WebAddress) {
    }

    public LinkViewModel(ISystemBrowser systemBrowser, Func<Uri> getUrl) : this(systemBrowser,
      getUrl, () => getUrl().OriginalString) {
    }

    public LinkViewModel(ISystemBrowser systemBrowser, Func<Uri> getUrl, Func<string> getText) {
      this.getText = getText;
      // getUrl is called when the command runs, not here, so the latest URL is opened.
      NavigateCommand = new RelayCommand(() => systemBrowser.NavigateToUrl(getUrl()));
    }

    public LinkViewModel(Func<string> getText, Action action) {
      this.getText = getText;
      NavigateCommand = new RelayCommand(action);
    }

    public RelayCommand NavigateCommand { get; }
    /// <summary>
    /// Nothing caches or watches this value, so bound views update only after LinkChanged is
    /// called.
    /// </summary>
    public string Text => getText();

    public void LinkChanged() {
      OnPropertyChanged(nameof(Text));
    }
  }
}
