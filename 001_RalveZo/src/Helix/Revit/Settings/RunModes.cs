/*
 * Holds a single process-wide static flag that any code can read or set; it starts false.
 */
namespace RalveZo.Helix.Revit.Settings
{
	public static class RunModes
	{
		public static bool LiveSyncModelEnabled { get; set; }
	}
}
