namespace DalteRia.Internal
{
    /// <summary>Win32 edit control styles, and the window scroll-bar styles edits and lists take.</summary>
    enum EditCtlStyle
    {
        ES_CENTER = 0x0001,
        ES_RIGHT = 0x0002,
        ES_MULTILINE = 0x0004,
        ES_AUTOVSCROLL = 0x0040,
        ES_AUTOHSCROLL = 0x0080,
        ES_NOHIDESEL = 0x0100,
        WS_HSCROLL = 0x00100000,
        WS_VSCROLL = 0x00200000,
    }

    /// <summary>Win32 combo box styles.</summary>
    enum ComboBoxTypeStyle
    {
        CBS_SIMPLE = 0x0001,
        CBS_DROPDOWN = 0x0002,
        CBS_DROPDOWNLIST = 0x0003,
        CBS_AUTOHSCROLL = 0x0040,
    }

    /// <summary>Win32 button styles.</summary>
    enum ButtonCtlStyle
    {
        BS_LEFTTEXT = 0x0020,
    }
}
