namespace Nornenia
{
    /// <summary>
    /// One localized text of <see cref="Loc"/>; <see cref="Str"/> returns the text.
    /// </summary>
    public partial class LocString
    {
        public LocString(string id, string text)
        {
            Id = id;
            Text = text;
        }

        public string Id { get; }

        public string Text { get; }

        public string Str()
        {
            return Text;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
