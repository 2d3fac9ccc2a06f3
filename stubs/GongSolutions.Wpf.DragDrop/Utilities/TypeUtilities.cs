// Stands in for gong-wpf-dragdrop (not served by any registry here): own code written from NorroRa's callers.
using System;
using System.Collections;
using System.ComponentModel;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class TypeUtilities
    {
        /// <summary>The list behind <paramref name="enumerable"/> (itself, or a collection view's source), or null.</summary>
        public static IList TryGetList(IEnumerable enumerable)
        {
            if (enumerable is ICollectionView view)
            {
                return view.SourceCollection as IList;
            }
            return enumerable as IList;
        }

        /// <summary>The most derived type all non-null items share (object when there are none).</summary>
        public static Type GetCommonBaseClass(IEnumerable items)
        {
            Type common = null;
            if (items != null)
            {
                foreach (object item in items)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    Type type = item.GetType();
                    if (common == null)
                    {
                        common = type;
                        continue;
                    }
                    while (!common.IsAssignableFrom(type))
                    {
                        common = common.BaseType;
                    }
                }
            }
            return common ?? typeof(object);
        }
    }
}
