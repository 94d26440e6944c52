/*
 * Declares an empty handler class with only a no-argument constructor.
 */
namespace TormeLia.AltKeys
{
	public class AltKeyHandler
	{
		public AltKeyHandler()
		{ }
	}
}
