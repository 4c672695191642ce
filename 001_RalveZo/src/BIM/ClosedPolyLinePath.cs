/*
 * Keeps a closed outline as points and serializes it only as segments, each point joined to the
 * next, with the last wrapping round to the first.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.BIM
{
    public class ClosedPolyLinePath
    {
        /// <summary>
        /// Ignored by JSON so the outline is written once, through Segments.
        /// </summary>
        [JsonIgnore] public List<Vector3> Points { get; set; } = new List<Vector3>();

        [JsonConstructor] public ClosedPolyLinePath() { }

        public ClosedPolyLinePath(IEnumerable<Vector3> points)
        {
            Points = points.ToList();
        }

        /// <summary>
        /// Setting the segments, as JSON does with a new list, restores the points from their starts.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public IEnumerable<LinearPath> Segments
        {
            set => Points = value.Select(s => s.Start).ToList();
            get
            {
                for (int i = 0; i < Points.Count; i++)
                {
                    var i2 = i + 1;
                    // Wrap: points A, B, C give segments A-B, B-C and C-A, so the count of
                    // segments equals the count of points, and no points give no segments.
                    if (i2 == Points.Count)
                    {
                        i2 = 0;
                    }

                    yield return new LinearPath()
                    {
                        Start = Points[i],
                        End = Points[i2]
                    };
                }
            }
        }
    }
}
