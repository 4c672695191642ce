/*
 * A LineElement subtype with no members beyond those it inherits.
 */
namespace RalveZo.BIM
{
	public class Pipe : LineElement
	{
		public Pipe()
		{
		}
	}
}
