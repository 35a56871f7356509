/*
 * Contract for asynchronously copying a piece of text to the system clipboard.
 */
using System.Threading.Tasks;

namespace Screamer.Windows.Core.Services.System;

public interface ISystemClipboard
{
    public Task CopyToClipboard(string text);
}
