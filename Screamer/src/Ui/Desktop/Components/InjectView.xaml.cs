/*
 * Hosts a view resolved from the dependency injection container inside the InjectedView element,
 * choosing it by the Type held in the ViewType dependency property. Each resolved view gets its
 * own service scope. That scope is disposed when ViewType changes, when the control unloads, or on
 * Dispose. The Loaded handler resolves the view again if unloading released the scope. In design
 * mode the type is created with Activator instead and no scope is made.
 */
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.DependencyInjection;
using Screamer.Ui.Desktop.Configuration;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Screamer.Ui.Desktop.Components;

public sealed partial class InjectView : UserControl, IDisposable
{
    /// <summary>
    /// Changing the value calls the static ViewTypeChanged callback, which resolves the hosted view
    /// again.
    /// </summary>
    public static readonly DependencyProperty ViewTypeProperty = DependencyProperty.Register(
        name: nameof(ViewType),
        propertyType: typeof(Type),
        ownerType: typeof(InjectView),
        typeMetadata: new PropertyMetadata(null, ViewTypeChanged)
    );

    private readonly CompositeDisposable? subscriptions;

    private IServiceScope? serviceScope;

    public Type? ViewType
    {
        get => (Type?)GetValue(ViewTypeProperty);
        set => SetValue(ViewTypeProperty, value);
    }

    public InjectView()
    {
        InitializeComponent();

        Loaded += (_, _) =>
        {
            // A null scope means nothing was resolved yet or the unload handler released it, so
            // the view is resolved again from the current ViewType.
            if (serviceScope is null)
            {
                ViewTypeChanged();
            }
        };

        subscriptions = new CompositeDisposable
        {
            this.WhenUnloaded()
                .ObserveOnSynchronizationContext()
                .Subscribe(e =>
                {
                    // Unloading releases the scope of the shown view; it is resolved again when loaded.
                    serviceScope?.Dispose();
                    serviceScope = null;
                })
        };
    }

    public void Dispose()
    {
        serviceScope?.Dispose();
        subscriptions?.Dispose();

        GC.SuppressFinalize(this);
    }

    private void ViewTypeChanged()
    {
        serviceScope?.Dispose();

        if (ViewType is null)
        {
            InjectedView.Content = null;

            return;
        }

        if (DesignTimeConfiguration.IsInDesignMode)
        {
            InjectedView.Content = Activator.CreateInstance(ViewType);

            return;
        }

        // The scope factory comes from the global Ioc.Default provider. The new scope owns the
        // view and its scoped services until it is disposed.
        serviceScope = Ioc.Default.GetRequiredService<IServiceScopeFactory>().CreateScope();
        InjectedView.Content = serviceScope.ServiceProvider.GetRequiredService(ViewType);
    }

    private static void ViewTypeChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
    {
        // Forwards only when the sender is an InjectView and the changed property is
        // ViewTypeProperty.
        if (dependencyObject is InjectView injectView &&
            eventArgs.Property == ViewTypeProperty)
        {
            injectView.ViewTypeChanged();
        }
    }
}
