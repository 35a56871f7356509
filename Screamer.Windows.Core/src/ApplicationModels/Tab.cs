/*
 * Holds one tab type as a record compared by value.
 */
namespace Screamer.Windows.Core.ApplicationModels;

public record Tab(TabType TabType);
