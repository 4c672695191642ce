/*
 * Shared static defaults: a settable level, and a pipe system type only this class assigns.
 */
using Autodesk.Revit.DB.Plumbing;
using RalveZo.Helix.Revit.Models;

namespace RalveZo.Helix.Revit
{
	public static class State
	{
		public static HelixLevel DefaultHelixLevel { get; set; }
		public static PipingSystemType DefaultHelixPipeSystemType { get; private set; }
	}
}
