/*
 * Opens an existing registry subkey for writing, or creates it when absent; names are matched
 * exactly, and a listed key that fails to open throws.
 */
using System;
using System.Linq;

using CommunityToolkit.Diagnostics;

namespace Microsoft.Win32;

public static class RegistryExtensions {
    public static RegistryKey CreateOrOpenSubKey(this RegistryKey key, string subkey) {
        Guard.IsNotNullOrWhiteSpace(subkey);
#pragma warning disable CA1062, CA2000
        return key.GetSubKeyNames().Any(k => k == subkey)
            ? key.OpenSubKey(subkey, writable: true) ?? throw new InvalidOperationException($"SubKey '{subkey}' is not found.")
            : key.CreateSubKey(subkey);
#pragma warning restore CA1062, CA2000
    }
}
