namespace inPoint.Common.HierarchyItemUtils
{
    /// <summary>An incoming field value converted to the field's type, and whether the field may be written.</summary>
    public partial class FieldResult
    {
        public FieldResult(object value, bool canWrite)
        {
            Value = value;
            CanWrite = canWrite;
        }

        public object Value { get; private set; }

        public bool CanWrite { get; private set; }
    }
}
