/*
 * Win32 combo box style bits in a long-backed enum. The low two bits form one value, not separate
 * flags: 3 (drop-down list) equals 1 | 2, so mask with 3 to tell them apart.
 */
namespace CustomControls.OS
{
    /// <summary>
    /// Combobox Styles
    /// </summary>
    public enum ComboBoxStyles : long
    {
        CBS_SIMPLE = 0x00000001L,
        CBS_DROPDOWN = 0x00000002L,
        CBS_DROPDOWNLIST = 0x00000003L,
        CBS_OWNERDRAWFIXED = 0x00000010L,
        CBS_OWNERDRAWVARIABLE = 0x00000020L,
        CBS_AUTOHSCROLL = 0x00000040L,
        CBS_OEMCONVERT = 0x00000080L,
        CBS_SORT = 0x00000100L,
        CBS_HASSTRINGS = 0x00000200L,
        CBS_NOINTEGRALHEIGHT = 0x00000400L,
        CBS_DISABLENOSCROLL = 0x00000800L,
        CBS_UPPERCASE = 0x00002000L,
        CBS_LOWERCASE = 0x00004000L
    }
}
