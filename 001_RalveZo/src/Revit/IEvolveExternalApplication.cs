namespace RalveZo.Revit
{
    /// <summary>
    /// An Evolve add-in application. Nothing reads a member through the interface: what the
    /// application tells about itself is read from EvolveExternalApplication.
    /// </summary>
    public interface IEvolveExternalApplication
    {
    }
}
