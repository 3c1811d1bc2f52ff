/*
 * Names view modes by int codes; each member casts straight to its number.
 */
using System.Collections.Generic;

namespace CustomControls.OS {
    /// <summary>
    /// View mode
    /// </summary>
    public enum DefaultViewType : int {
        Icons = 28713,
        List = 28715,
        Details = 28716,
        Thumbnails = 28717,
        Tiles = 28718,
    }
}
