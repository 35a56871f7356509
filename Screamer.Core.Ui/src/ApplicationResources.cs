namespace Screamer.Core.Ui;

/// <summary>
/// Texts of the application's own controls.
/// </summary>
public static class ApplicationResources
{
    /// <summary>Confirm button of a notice that asks for consent.</summary>
    public const string ConfirmActionConfirm = "Yes";
}
