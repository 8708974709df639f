using System.Collections.Generic;

namespace BackIIsLog
{
    /// <summary>
    /// The settings entries, in file order.
    /// </summary>
    public class PathColl<T> : List<T>
    {
    }
}
