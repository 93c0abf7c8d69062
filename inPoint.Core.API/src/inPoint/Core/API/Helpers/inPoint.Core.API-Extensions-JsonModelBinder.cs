using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace inPoint.Core.API.Helpers
{
	/// <summary>
	/// This is json model binder for swagger generation
	/// <para>https://stackoverflow.com/questions/46183333/c-sharp-net-core-swashbuckle-2-0-and-formdata-json-object-inside-formdata/46187036#46187036</para>
	/// </summary>
	public class JsonModelBinder : IModelBinder
	{
		/// <summary>
		/// Binding model async method
		/// </summary>
		/// <param name="bindingContext"></param>
		/// <returns></returns>
		public Task BindModelAsync(ModelBindingContext bindingContext)
		{
			if (bindingContext == null) { throw new System.ArgumentNullException(nameof(bindingContext)); }

			// Check the value sent in
			var valueProviderResult = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
			// When the field is absent the result stays unset, so the binder reports no value and
			// other binders or validation decide.
			if (valueProviderResult != ValueProviderResult.None)
			{
				// Recording the raw value first keeps it in model state for error display even if
				// deserialization throws.
				bindingContext.ModelState.SetModelValue(bindingContext.ModelName, valueProviderResult);

				// Attempt to convert the input value
				var valueAsString = valueProviderResult.FirstValue;
				var result = JsonConvert.DeserializeObject(valueAsString, bindingContext.ModelType);
				// A literal "null" in the field deserializes to null and is treated as not bound
				// rather than bound to null.
				if (result != null)
				{
					bindingContext.Result = ModelBindingResult.Success(result);
					return Task.CompletedTask;
				}
			}

			return Task.CompletedTask;
		}
	}
}
