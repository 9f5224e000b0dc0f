/*
 * Declares an empty internal type with only a parameterless constructor.
 */
namespace VisualEther
{
	internal class MultiDictionary
	{
		public MultiDictionary()
		{
		}
	}
}
