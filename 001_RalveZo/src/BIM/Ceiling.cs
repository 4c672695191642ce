/*
 * Ceiling data: a closed boundary, optional holes, a host level and a thickness, set by the public
 * constructor or filled by Json.NET through the private one; neither constructor sets Holes, so it
 * stays null until supplied.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RalveZo.BIM
{
    public class Ceiling
    {
        public Ceiling(ClosedPolyLinePath boundary, Level hostLevel, double thickness)
        {
            BoundaryPath = boundary;
            HostLevel = hostLevel;
            Thickness = thickness;
        }

        [JsonConstructor] private Ceiling() { }

        public virtual ClosedPolyLinePath BoundaryPath { get; set; }
        public virtual List<ClosedPolyLinePath> Holes { get; set; }

        public virtual Level HostLevel { get; set; }
        public double Thickness { get; set; }
    }
}
