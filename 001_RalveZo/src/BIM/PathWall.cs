using Newtonsoft.Json;

namespace RalveZo.BIM
{
    /// <summary>
    /// Wall laid out along one straight path, with height and base offset given separately.
    /// </summary>
    public class PathWall : Wall
    {
        /// <summary>
        /// Wall is drawn following a straight path, so a start and end point
        /// can be defined
        /// </summary>
        public LinearPath WallPath { get; set; }

        /// <summary>
        /// The height of the Wall
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// The headroom from the ground
        /// </summary>
        public double BaseOffset { get; set; }
    }
}
