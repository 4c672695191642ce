using System;
using System.Reflection;

namespace RalveZo.Revit
{
    /// <summary>
    /// What an Evolve add-in application tells about itself and the Revit session it runs in.
    /// </summary>
    public interface IEvolveExternalApplication
    {
        Assembly Assembly { get; }
        string Namespace { get; }
        string AssemblyPath { get; }
        IntPtr RevitWindowHandle { get; }
        int RevitVersion { get; }
        EvolveRevitAnalytics AppAnalytics { get; }
        string AppName { get; }
        string AppVersion { get; }
        string AppGuid { get; }
        Autodesk.Revit.UI.UIDocument CurrentUIDocument { get; }
        Autodesk.Revit.DB.Document CurrentDocument { get; }
        Autodesk.Revit.DB.View CurrentActiveView { get; }
    }
}
