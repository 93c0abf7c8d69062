/*
 * Search field contract: a form field that supplies the character for splitting multi-value input.
 */
#region Imports using


#region Nornenia Assemblies

using Nornenia.Forms.Controls;

#endregion

#endregion

namespace Nornenia.Forms.Search
{
    public interface IFormSearchField : IFormField
    {
        char GetSplitterChar();
    }
}
