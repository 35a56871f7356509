using System;
using System.Collections.Generic;
using System.Text;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.InterProcess;

namespace Screamer.Core.Messages.Commands;

/// <summary>
/// Represents a request to handle a URI within the application, for example when the user clicks on a notification. This should only be
/// dispatched internally by native side code which requests the current instance of the application open the specified item.
/// </summary>
public record HandleResourceUri() : SystemMessage, ICommand
{
    private Uri _uri = new Uri("about:blank");

    /// <summary>The Uri to be handled.</summary>
    public Uri Uri {
        get => _uri;
        set => _uri = value;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        var builder = new StringBuilder(nameof(HandleResourceUri));
        builder.Append(" { ");
        
        // PrintMembers here always returns true, so the closing brace always follows a space, e.g.
        // "HandleResourceUri { Uri = x }".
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
        // The separator goes in only when the base printed something, so no leading comma appears.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        
        builder.Append(nameof(Uri)).Append(" = ");
        builder.Append(Uri);

        return true;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Mixes the base hash with the Uri hash so records that compare equal also hash equally.
        return base.GetHashCode() * -1521134295 + EqualityComparer<Uri>.Default.GetHashCode(_uri);
    }

    /// <inheritdoc />
    public virtual bool Equals(HandleResourceUri? other)
    {
        return (object)this == other || base.Equals(other) && EqualityComparer<Uri>.Default.Equals(_uri, other._uri);
    }
}
