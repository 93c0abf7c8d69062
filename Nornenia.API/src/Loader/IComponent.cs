/*
 * A loadable component with its ids and the objects it depends on; RemoveDependency returns a
 * bool.
 */
namespace Nornenia.API.Loader
{
	public interface IComponent
	{
		string ComponentID { get; set; }
		string InternalID { get; set; }
		int ID { get; set; }

		bool RemoveDependency(IComponent component);

		DependentObjectList DependentObjects { get; set; }
	}
}
