/*
 * Alignment options; NotSet is listed first, making it the default value.
 */
namespace Nornenia.WCF.DTO.Hierarchy {
    public enum CellAlign {
        NotSet,
        Left,
        Center,
        Right,
        Justify
    }

}
