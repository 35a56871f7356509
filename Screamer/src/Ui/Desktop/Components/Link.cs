/*
 * A user control whose LinkText element marks left mouse button presses as handled. On the Return
 * key it runs the NavigateCommand of the LinkViewModel found in the DataContext of the element
 * that raised the key event. The mouse subscription lives in a CompositeDisposable that Dispose
 * releases, and in design mode no subscription is made.
 */
using Screamer.Ui.Desktop.Configuration;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Screamer.Ui.Desktop.Components
{
    public sealed partial class Link : UserControl, IDisposable
    {
        private readonly CompositeDisposable? subscriptions;

        public Link()
        {
            InitializeComponent();

            if (DesignTimeConfiguration.IsInDesignMode)
            {
                // Prevents errors on the designer.
                return;
            }

            subscriptions = new CompositeDisposable
            {
                Observable.FromEventPattern<MouseButtonEventArgs>(LinkText, nameof(MouseLeftButtonDown))
                        .Subscribe(e => 
                        {
                            // Marking the press handled stops MouseLeftButtonDown from routing
                            // further up the element tree.
                            e.EventArgs.Handled = true;
                        })
            };
        }

        public void Dispose()
        {
            subscriptions?.Dispose();

            GC.SuppressFinalize(this);
        }

        private void LinkText_KeyDown(object sender, KeyEventArgs e)
        {
            // OriginalSource is the element that first got the key event, so its DataContext
            // supplies the view model.
            if (e.Key == Key.Return && e.OriginalSource is FrameworkElement source)
            {
                if (source.DataContext is LinkViewModel linkViewModel)
                {
                    linkViewModel.NavigateCommand.Execute(null);
                }
            }
        }
    }
}
