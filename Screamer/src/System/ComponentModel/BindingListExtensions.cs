/*
 * Extension helpers for BindingList: one appends a sequence one item at a time, and the other
 * reverses the list in place.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Diagnostics;

namespace System.ComponentModel;

public static class BindingListExtensions
{
    public static void AddRange<T>(this BindingList<T> list, IEnumerable<T>? items)
    {
        Guard.IsNotNull(list, nameof(list));

        // A null sequence is treated as nothing to add, not as an error.
        if (items is null)
        {
            return;
        }

        foreach (var item in items)
        {
            list.Add(item);
        }
    }

    public static void ReverseList<T>(this BindingList<T> list)
    {
        Guard.IsNotNull(list, nameof(list));

        // The items are copied to an array first because the list is cleared on the next line. A
        // lazy reverse over the list itself would then find the list empty and add nothing back.
        var reversed = list.ToArray().Reverse();
        list.Clear();
        list.AddRange(reversed);
    }
}
