using System.Collections.Generic;

namespace ExtendedFunctions
{
    /// <summary>
    /// List of the items picked in a selection tree; copying takes the items, not the list.
    /// </summary>
    public class ExtendedList<T> : List<T>
    {
        public ExtendedList()
        {
        }

        public ExtendedList(IEnumerable<T> items) : base(items)
        {
        }
    }
}
