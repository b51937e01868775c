/*
 * Lazily yields every logical descendant of a dependency object depth-first, each child before its
 * own descendants; children that are not DependencyObjects, such as plain strings, are skipped
 * together with anything below them.
 */
using System.Collections.Generic;
using System.Windows;

namespace XSearch
{
    public static class DependencyObjectExtension
    {
        public static IEnumerable<DependencyObject> AllLogicalChildren(this DependencyObject o)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(o))
            {
                if (child is DependencyObject)
                {
                    yield return (DependencyObject)child;
                    if (child is DependencyObject)
                        foreach (var innerChild in ((DependencyObject)child).AllLogicalChildren())
                        {
                            yield return innerChild;
                        }
                }
            }
        }
    }
}
