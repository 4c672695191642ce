using Newtonsoft.Json;

namespace RalveZo.BIM
{
    /// <summary>
    /// Subclasses must supply Length and Height; Profile defaults to null.
    /// </summary>
    public abstract class ProfileWall : Wall
    {

        /// <summary>
        /// The profile of the wall, used to determine length.
        /// you just need the start and end points.
        /// </summary>
        public ClosedPolyLinePath Profile { get; set; } = null;

        public abstract double Length { get; set; }

        public abstract double Height { get; set; }

        /// <summary>
        /// Virtual, so subclasses may derive the level instead of storing it.
        /// </summary>
        public virtual Level HostLevel { get; set; }



        /// <summary>
        /// Is the Wall structural or should it be ignored for structural sims
        /// </summary>
        public bool IsStructural { get; set; } = false;
    }
}
