/*
 * A log extender that looks for an "Exception" entry in a record's data and, when that entry holds
 * an Exception, passes it to Demystify. Other records are left untouched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Screamer.Core.Desktop.Services.Logging.Extenders {
    public class ExceptionExtender: TinyLogger.ILogExtender {
        public ExceptionExtender() {
        }

        public void Extend( Dictionary<string, object> data ) {
            if ( !data.TryGetValue( "Exception", out object o ) )
                return;

            var ex = o as Exception;
            if ( ex == null )
                return;

            ex.Demystify();
        }
    }
}
