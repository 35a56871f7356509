/*
 * Marks a module with one integer revision, exposed through the public Revision field.
 */
using System;

[AttributeUsage(AttributeTargets.Module, Inherited = false, AllowMultiple = false)]
internal sealed class ModuleRevisionAttribute : Attribute
{
    public readonly int Revision;

    public ModuleRevisionAttribute(int revision)
    {
        Revision = revision;
    }
}
