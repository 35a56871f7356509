/*
 * A note attribute for classes, allowed once per class and not inherited, emitted only when DEBUG
 * is defined.
 */
using System;
using System.Diagnostics;

[AttributeUsage(
  AttributeTargets.Class,
  AllowMultiple = false,
  Inherited = false
)]
[Conditional("DEBUG")]
internal sealed class DebugNoteAttribute: Attribute
{
  private readonly string? _note;
}
