/*
 * Checks that the status report keeps only the statuses of the latest model load, then appends the
 * entries that a DWG layer import adds. The test posts a mapping and a model to the hub and loads
 * them into a new Revit project. It then removes one face element, posts the model again and
 * reloads. The report is compared with the import status the hub stored, before a DXF layer is
 * imported as pipes and the category filter is exercised.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using RalveZo.Helix.Revit.UI.ViewModels;
using Xunit;

namespace Helix.Tests
{
    public class StatusReportTests
    {
        [Fact]
        public void TheReportHoldsTheLastLoadAndWhatDwgLayersAdd()
        {
            var model = JObject.Parse(Revit.Data("model.json"));
            Hub.Post("projects/1/mapping", Revit.Data("mapping.json"));
            Hub.Post("projects/1/model", model.ToString());
            var doc = Revit.NewProject();
            Revit.Press("Load Model");
            ((JArray)model["face_elements"]).First(f => (int)f["category"] == 1).Remove();
            Hub.Post("projects/1/model", model.ToString());

            Revit.Press("Load Model");

            var report = StatusReportViewModel.Instance;
            var secondLoad = JArray.Parse(Hub.Get("projects/1/model/revitimport/status"));
            // Messages must match the hub's list in order, so statuses from the first load must
            // have been cleared rather than kept.
            Assert.Equal(secondLoad.Select(s => (string)s["Message"]), report.Statuses.Select(s => s.Message));
            Assert.DoesNotContain(report.Statuses, s => s.SketchupPersistentId == "11");

            Revit.Host.Activate(Revit.All<Autodesk.Revit.DB.ViewPlan>(doc).First());
            Revit.Host.ImportDxf(Path.Combine(Revit.Folder, "Data", "plan.dxf"));
            DwgToRevitWindowViewModel.UIApplication = Revit.Host.UIApplication;
            var mapping = new RalveZo.Helix.Revit.Models.DWG.DWGMapping
            {
                LayerMappings = { new RalveZo.Helix.Revit.Models.MappableDWGLayer("P-PIPE", (int)Autodesk.Revit.DB.BuiltInCategory.OST_PipeCurves) { SelectedParameterSettings = new System.Collections.Generic.List<RalveZo.Helix.Revit.Models.ParameterSetting>(), SelectedWidth = 0.5 / 12, SelectedFamilyTypeUniqueId = Revit.All<Autodesk.Revit.DB.Plumbing.PipeType>(doc).Single().UniqueId } }
            };
            new RalveZo.Helix.Revit.Commands.ElementsByImportInstanceLayerCommand().Execute(Revit.Host.UIApplication, mapping, (_, __) => { });

            // The layer import appends exactly two statuses after the reload's entries, and both
            // are in the Pipes category.
            Assert.Equal(secondLoad.Count + 2, report.Statuses.Count);
            Assert.Equal(new[] { "Pipes", "Pipes" }, report.Statuses.Skip(secondLoad.Count).Select(s => s.Category));

            // A category filter narrows FilteredStatuses to matching entries, and "All" gives back
            // the full list in the same order.
            report.CategoryFilterState = "Pipes";
            Assert.Equal(report.Statuses.Skip(secondLoad.Count), report.FilteredStatuses);
            report.CategoryFilterState = "All";
            Assert.Equal(report.Statuses, report.FilteredStatuses);
        }
    }
}
