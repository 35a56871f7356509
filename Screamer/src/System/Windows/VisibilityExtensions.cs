namespace System.Windows;

public static class VisibilityExtensions
{
    /// <summary>Visible for true, collapsed for false.</summary>
    public static Visibility ToVisibility(this bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;
}
