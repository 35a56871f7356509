/*
 * Implements ISystemClipboard by ignoring the text and returning a completed task.
 */
using System.Threading.Tasks;

namespace Screamer.Core.Ui.Services.SystemServices;

public class DesignerSystemClipboard : ISystemClipboard
{
    public Task CopyToClipboard(string text)
    {
        return Task.CompletedTask;
    }
}
