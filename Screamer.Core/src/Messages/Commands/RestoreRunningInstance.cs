using System;
using System.Text;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Dispatcher.Models;
using Screamer.Core.Services.InterProcess;

namespace Screamer.Core.Messages.Commands;

/// <summary>
/// Represents a request to restore this application to the user as in response to them trying to launch the application again
/// while it is already running in the background.
/// </summary>
public record RestoreRunningInstance : SystemMessage, ICommand
{
    /// <summary>
    /// Initialises an instance of <see cref="RestoreRunningInstance" />
    /// </summary>
    public RestoreRunningInstance()
    {
        // Every instance starts with a System broadcast; a with-expression copies it rather than
        // running this constructor.
        Broadcast = Broadcast.System;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        var builder = new StringBuilder(nameof(RestoreRunningInstance));
        builder.Append(" { ");
        
        // With no members printed the result is "RestoreRunningInstance { }" with a single space.
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        
        builder.Append('}');

        return builder.ToString();
    }

    /// <inheritdoc />
    protected override bool PrintMembers(StringBuilder builder)
    {
        return base.PrintMembers(builder);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // There are no fields of its own, so hashing and equality defer entirely to the base
        // record.
        return base.GetHashCode();
    }

    /// <inheritdoc />
    public virtual bool Equals(RestoreRunningInstance? other)
    {
        return (object)this == other || base.Equals(other);
    }
}
