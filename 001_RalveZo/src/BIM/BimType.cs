namespace RalveZo.BIM
{
    /// <summary>
    /// The kind of an exchanged element, sent to and from the hub as the element's "category".
    /// </summary>
    public enum BimType
    {
        Levels,
        Walls,
        CurtainWalls,
        Roofs,
        Floors,
        Ceilings,
        Doors,
        Windows,
        GenericElements,
        Topography,
        Pipes
    }
}
