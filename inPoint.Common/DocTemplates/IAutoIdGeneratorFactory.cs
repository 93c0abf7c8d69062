namespace inPoint.Common.DocTemplates
{
    /// <summary>Makes the (not yet initialized) auto id generator of one document creation.</summary>
    public interface IAutoIdGeneratorFactory
    {
        IAutoIdGenerator Create();
    }
}
