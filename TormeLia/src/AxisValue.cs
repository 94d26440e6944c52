/*
 * Pairs a string property name with an integer value, both set once by the constructor but left
 * publicly writable.
 */
namespace TormeLia
{
	public class AxisValue
	{
		public string property;
		public int value;

		public AxisValue(string property, int value)
		{
			this.property = property;
			this.value = value;
		}
	}
}
