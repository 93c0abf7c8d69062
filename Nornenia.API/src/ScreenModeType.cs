/*
 * Screen layouts: one screen, or two panes placed right, left, top or bottom.
 */
using System;

namespace Nornenia.API
{
    [Serializable]
    public enum ScreenModeType
    {
	    OneScreen = 0,
        DualRight = 1,
        DualLeft = 2,
        DualTop = 3,
        DualBottom = 4
    }
}
