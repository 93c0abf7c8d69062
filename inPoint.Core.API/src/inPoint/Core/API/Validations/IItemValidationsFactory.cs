namespace inPoint.Core.API
{
    public partial interface IItemValidationsFactory
    {
        (IItemValidations, IItemValidationUtils) Build(ItemValidationOptions options);
    }
}
