/*
 * Ways a custom action opens: link, three modal sizes, or JavaScript.
 */
using System;

namespace Nornenia.API
{
    [Serializable]
    public enum CustomActionMode
    {
        Link = 0,
        ModalLarge = 1,
        ModalMedium = 2,
        ModalSmall = 3,
        JavaScript = 4,
    }
}
