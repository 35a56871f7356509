/*
 * Marks classes with a label; being conditional on DEBUG, it is applied only in DEBUG builds.
 */
using System;
using System.Diagnostics;

[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
[Conditional("DEBUG")]
sealed class LabelAttribute : Attribute {
    readonly string _label = null!;
    public LabelAttribute() { }
    public string Label { get => _label; init => _label = value; }
}
