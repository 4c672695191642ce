/*
 * Maps the layers of a selected DWG import to Revit categories and family types, keeps that
 * mapping stored through HubService, moves it to and from .hlx files, and starts element creation.
 * SetDWGMappableListItems fills PossibleDWGLayers from an import instance and, for a new document,
 * rebuilds MappedDWGLayers from the hub mapping through UpdateMappingInView. Adding, removing or
 * changing a row calls UpdateMappingInHub, which turns the rows into a DWGMapping with
 * MakeDwgMapping. CreateElements runs inside Revit's API context through RevitTask, checks the
 * rows, then passes the mapping to ElementsByImportInstanceLayerCommand, which reports progress
 * through UpdateProgress. The static UIApplication has to be set before CreateElements runs.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Helix.Revit.Commands;
using RalveZo.Helix.Revit.Exceptions;
using RalveZo.Helix.Revit.HelperClasses;
using RalveZo.Helix.Revit.Models;
using RalveZo.Helix.Revit.Models.DWG;
using RalveZo.Helix.Revit.UI.Helpers.Enum;
using RalveZo.Helix.Revit.UI.Views;
using RalveZo.Helix.UI.ValueConverters;
using Revit.Async;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using DialogResult = System.Windows.Forms.DialogResult;
using Environment = System.Environment;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace RalveZo.Helix.Revit.UI.ViewModels
{
    public class DwgToRevitWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// Last document whose layers were loaded; SetDWGMappableListItems compares against it to
        /// decide whether to reset both lists and reload the hub mapping.
        /// </summary>
        private Document currentDocument = null;

        public string WindowName => "RalveZo | Helix - " + HubService.GetHubVersion();
        /// <summary>
        /// Static, so every instance of this view model shares it; CreateElements reads the active
        /// selection and runs the command through it.
        /// </summary>
        public static UIApplication UIApplication { get; set; }
        /// <summary>
        /// Layers offered for mapping; entries kept from an earlier load stay in place and new ones
        /// are appended in name order.
        /// </summary>
        public ObservableCollection<DWGLayerViewModel> PossibleDWGLayers { get; } = new ObservableCollection<DWGLayerViewModel>();
        /// <summary>
        /// Rows the user has mapped; MakeDwgMapping converts each into a MappableDWGLayer for the
        /// hub, an export file or element creation.
        /// </summary>
        public ObservableCollection<MappableDWGLayerViewModel> MappedDWGLayers { get; } = new ObservableCollection<MappableDWGLayerViewModel>();

        private string _progressText;

        public string ProgressText
        {
            get => _progressText;
            set
            {
                // The equality guard keeps PropertyChanged from firing when the text is unchanged,
                // which matters because UpdateProgress sets it on every progress report.
                if (string.Equals(_progressText, value)) return;
                _progressText = value;
                OnPropertyChanged();
            }
        }

        private double _progressValue;

        public double ProgressValue
        {
            get => _progressValue;
            set
            {
                if (_progressValue == value) return;
                _progressValue = value;
                OnPropertyChanged();
            }
        }
        #region Fields

        private string _selectedLinkName = "";
        
        #endregion

        #region Properties

        public string SelectedLinkName
        {
            get => _selectedLinkName;
            set
            {
                if (string.Equals(_selectedLinkName, value)) return;
                _selectedLinkName = value;
                // Also notifies ExportMappingCommand so bindings fetch it again; the export dialog
                // takes its default file name from this value.
                OnPropertyChanged(nameof(ExportMappingCommand));
                OnPropertyChanged();
            }
        }

        private bool _linkIsSelected = false;

        public bool LinkIsSelected
        {
            get => _linkIsSelected;
            set
            {
                if (_linkIsSelected == value) return;
                _linkIsSelected = value;
                OnPropertyChanged();
            }
        }

        #region Commands

        /// <summary>
        /// Each getter builds a new RelayCommand on every read, so no command object keeps state
        /// between bindings.
        /// </summary>
        public ICommand MappingChangedCommand => new RelayCommand(_ => UpdateMappingInHub());

        /// <summary>
        /// AddLayerToMapping returns a Task that is dropped here; its own try block handles
        /// failures.
        /// </summary>
        public ICommand AddLayerToMappingCommand => new RelayCommand(_ => AddLayerToMapping());

        /// <summary>
        /// The command parameter is passed through and must be the MappableDWGLayerViewModel row to
        /// remove.
        /// </summary>
        public ICommand RemoveLayerFromMappingCommand => new RelayCommand(RemoveLayerFromMapping);

        public ICommand ImportMappingCommand => new RelayCommand(_ => ImportMapping());

        public ICommand ExportMappingCommand => new RelayCommand(_ => ExportMapping());

        public ICommand CreateElementsCommand => new RelayCommand(_ => CreateElements());

        #endregion

        #region Methods

        public void SetDWGMappableListItems(Document doc, ImportInstance importInstance)
        {
            try
            {
                // A non-null document counts as new when none is remembered, the remembered one is
                // no longer valid, or it differs; with a null document this is false.
                var isNewDocument = doc != null && (currentDocument == null || !currentDocument.IsValidObject || !doc.Equals(currentDocument));

                // Only the second tuple item, the layer names, is used here.
                var tupleLayers = HelixUtilities.BlocksAndLayerNamesByImportInstance(doc, importInstance);
                var layers = tupleLayers.Item2;
                // The document is remembered only once its lists are rebuilt below, so an import
                // without layers leaves a new document still to be treated as new.
                if (layers.Count == 0)
                {
                    return;
                }
                currentDocument = doc;

                IEnumerable<DWGLayerViewModel> possibleDwgLayers;

                if (isNewDocument)
                {
                    PossibleDWGLayers.Clear();
                }
                else
                {
                    // For the same document, possible layers still used by a mapped row are kept
                    // and the rest are removed before the new import's layers are merged in.
                    // Example: possible {A,B,C}, A mapped, new layers {B,D}: removal leaves {A},
                    // then B and D are added, giving {A,B,D}.
                    var alreadyMapped = MappedDWGLayers.Select(m => m.DWGLayer).ToList();

                    var layersToRemove = PossibleDWGLayers.ToList();
                    foreach (var dwgLayerViewModel in layersToRemove)
                    {
                        if (alreadyMapped.Contains(dwgLayerViewModel))
                        {
                            continue;
                        }

                        PossibleDWGLayers.Remove(dwgLayerViewModel);
                    }
                }

                possibleDwgLayers = layers.Select(l => new DWGLayerViewModel(l)).OrderBy(l => l.Name);
                foreach (var dwgLayerViewModel in possibleDwgLayers)
                {
                    // Contains relies on DWGLayerViewModel equality, so a layer kept above is not
                    // added a second time.
                    if (PossibleDWGLayers.Contains(dwgLayerViewModel))
                    {
                        continue;
                    }
                    PossibleDWGLayers.Add(dwgLayerViewModel);
                }


                // Runs after PossibleDWGLayers is filled because UpdateMappingInView only restores
                // rows whose layer name is found there; the document units are also handed to the
                // value converter for parameter display.
                if (isNewDocument)
                {
                    MappedDWGLayers.Clear();
                    ParameterStorageTypeValueConverter.DocumentUnits = doc.GetUnits();

                    var loadedMapping = HelixDWGUtilities.GetCurrentMappingFromHub();
                    UpdateMappingInView(loadedMapping);
                }

                // An empty mapping gets one default row built from the first possible layer.
                if (MappedDWGLayers.Count == 0)
                {
                    AddLayerToMapping();
                }

                UpdateMappingInHub();
            }
            catch
            {
                // Any failure while loading layers is only reported to analytics; the user sees no
                // message.
                Analytics.TriggerEvent(HelixApp.Instance, "Map Elements (DWG) Events",
                    "Map Elements - Issue Occurred", true, "DWG");
            }
        }

        /// <summary>
        /// Fixed category choices; the first entry, Columns, is the default for new rows and for
        /// saved mappings whose category id is not in this list.
        /// </summary>
        public static IEnumerable<CategoryViewModel> PossibleCategories { get; } = new List<CategoryViewModel>
        {
            new CategoryViewModel("Columns", BuiltInCategory.OST_Columns),
            new CategoryViewModel("Doors", BuiltInCategory.OST_Doors),
            new CategoryViewModel("Pipes", BuiltInCategory.OST_PipeCurves),
            new CategoryViewModel("Railings", (BuiltInCategory) (-2000175)),
            new CategoryViewModel("Room Separators", BuiltInCategory.OST_RoomSeparationLines),
            new CategoryViewModel("Space Separators", BuiltInCategory.OST_MEPSpaceSeparationLines),
            new CategoryViewModel("Structural Columns", BuiltInCategory.OST_StructuralColumns),
            new CategoryViewModel("Walls", BuiltInCategory.OST_Walls),
            new CategoryViewModel("Windows", BuiltInCategory.OST_Windows)
        };

        /// <summary>
        /// Builds a row from the first possible layer and the first category, loads its options and
        /// preselects the first family type. With no possible layers no row is added, yet the hub
        /// update and the success message still run.
        /// </summary>
        private async Task AddLayerToMapping()
        {
            try
            {
                if (PossibleDWGLayers.Count > 0)
                {
                    var dwgItemViewModel = PossibleDWGLayers.First();
                    var mappableDWGLayerVM = new MappableDWGLayerViewModel(dwgItemViewModel, PossibleCategories.FirstOrDefault());
                    // Awaited so FamilyTypes is filled before the first one is chosen below.
                    await mappableDWGLayerVM.UpdateOptionsOnCategoryChanged();
                    if (mappableDWGLayerVM.FamilyTypes.Any())
                    {
                        mappableDWGLayerVM.SelectedFamilyType = mappableDWGLayerVM.FamilyTypes.FirstOrDefault();
                    }
                    
                    MappedDWGLayers.Add(mappableDWGLayerVM);
                }

                UpdateMappingInHub();
                DwgToRevitControl.OpenSnackBar("Layer Added", ReportType.Success);
            }
            catch
            {
                Analytics.TriggerEvent(HelixApp.Instance, "Map Elements (DWG) Events",
                    "Map Elements - Issue Occurred Adding New Layer Mapping", true, "DWG");
                DwgToRevitControl.OpenSnackBar("Adding Layer Failed", ReportType.Fail);
            }
        }

        private void RemoveLayerFromMapping(object o)
        {
            try
            {
                // Parameters that are not a mapping row are ignored.
                if (!(o is MappableDWGLayerViewModel item))
                {
                    return;
                }

                // The last remaining row is never removed, so this command cannot empty the
                // mapping.
                if (MappedDWGLayers.Count == 1)
                {
                    return;
                }

                MappedDWGLayers.Remove(item);
                UpdateMappingInHub();
                DwgToRevitControl.OpenSnackBar("Layer Removed", ReportType.Success);
            }
            catch
            {
                Analytics.TriggerEvent(HelixApp.Instance, "Map Elements (DWG) Events",
                    "Map Elements - Issue Occurred Removing Layer Mapping", true, "DWG");
                DwgToRevitControl.OpenSnackBar("Removing Layer Failed", ReportType.Fail);
            }
        }

        /// <summary>
        /// Appends one row for each saved layer mapping whose layer name exists in
        /// PossibleDWGLayers; saved layers missing from the current import are skipped. Callers
        /// clear MappedDWGLayers first.
        /// </summary>
        private void UpdateMappingInView(DWGMapping mapping)
        {
            var possibleDwgLayers = PossibleDWGLayers;

            foreach (var mappableDwgLayer in mapping.LayerMappings)
            {
                var dwgItemViewModel = 
                    possibleDwgLayers.FirstOrDefault(l => l.Name.Equals(mappableDwgLayer.LayerName));
                if (dwgItemViewModel == null)
                {
                    continue;
                }

                // The saved category is stored as the integer value of a BuiltInCategory and is
                // matched against the same conversion here.
                var categoryOption = PossibleCategories.FirstOrDefault(c => (int) c.BuiltInCategory == mappableDwgLayer.SelectedCategory);
                if (categoryOption == null) categoryOption = PossibleCategories.FirstOrDefault();


                var mappedLayerVM = new MappableDWGLayerViewModel(dwgItemViewModel, categoryOption)
                {
                    FindCenterLine = mappableDwgLayer.FindCenterLine,
                    MinimumJunctureWidth = mappableDwgLayer.MinimumJunctureWidth,
                    MaximumJunctureWidth = mappableDwgLayer.MaximumJunctureWidth,
                };

                // Loads the category's family types and parameters, passing the saved type id and
                // parameter settings along.
                mappedLayerVM.UpdateOptionsOnCategoryChanged(mappableDwgLayer.SelectedFamilyTypeUniqueId, mappableDwgLayer.SelectedParameterSettings);
                // The sizes of a pipe type share its UniqueId, so the saved width picks the size.
                mappedLayerVM.SelectedFamilyType = mappedLayerVM.FamilyTypes.FirstOrDefault(f => f.UniqueId == mappableDwgLayer.SelectedFamilyTypeUniqueId && f.Width == mappableDwgLayer.SelectedWidth)
                    ?? mappedLayerVM.SelectedFamilyType;

                mappedLayerVM.DisplayedSelectionFamilyTypeMode = mappableDwgLayer.SelectFamilyTypeMode;
                // In multiple-type mode the mapper set is rebuilt over this row's family types
                // from the saved FamilyTypeMapperSet.
                if (mappedLayerVM.DisplayedSelectionFamilyTypeMode == FamilyTypeSelectionMode.MultipleFamilyTypeSelection)
                {
                    mappedLayerVM.FamilyMapperSet = new FamilyMapperSetViewModel(mappedLayerVM.FamilyTypes);
                    mappedLayerVM.FamilyMapperSet.BuildFiltersFromHelixMapperSet(mappableDwgLayer.FamilyTypeMapperSet);
                }



                MappedDWGLayers.Add(mappedLayerVM);
            }
        }

        private void UpdateMappingInHub()
        {
            // Nothing is sent while either list is empty, so a stored mapping is not overwritten
            // before any layers are loaded.
            if (PossibleDWGLayers.Count == 0 || MappedDWGLayers.Count == 0)
            {
                return;
            }

            try
            {
                // Only rows with a selected type, or whose first mapper entry has one, are sent.
                // Example: three rows where one has no type in either form send two layer
                // mappings.
                var completedMappings = MappedDWGLayers
                    .Where(i => i.SelectedFamilyType != null || i.FamilyMapperSet.FamilyMapperOrFamilyMapperSets.First().SelectedFamilyType != null).ToList();

                var mapping = MakeDwgMapping(completedMappings);

                HubService.DWGMappingToHub(mapping);
            }
            catch
            {
                // Failures are reported to analytics only.
                Analytics.TriggerEvent(HelixApp.Instance, "Map Elements (DWG) Events",
                    "Map Elements - Issue Occurred", true, "DWG");
            }
        }

        private void CreateElements()
        {
            // The body runs in Revit's API context, and the returned task is not awaited, so this
            // method returns before creation finishes.
            RevitTask.RunAsync(() =>
            {
                // Pushes the latest rows to the hub before the checks below.
                UpdateMappingInHub();

                // Only checks that something is selected; the selected element itself is not
                // inspected here.
                if (UIApplication.ActiveUIDocument.Selection.GetElementIds().Count == 0)
                {
                    throw new HelixExceptionWithDialog(
                        "No DWG selected. Select a DWG and try again.");
                }

                if (!MappedDWGLayers.Any())
                {
                    DwgToRevitControl.OpenSnackBar("No Mapped Layers Added", ReportType.Notification);
                    return;
                }

                // Door or window rows with no wall row produce a notice, but creation stops only
                // when that is the only row. Example: rows Doors and Columns show the notice and
                // then continue.
                if (MappedDWGLayers.Any(x => x.SelectedCategory.BuiltInCategory.Equals(BuiltInCategory.OST_Doors) || MappedDWGLayers.Any(b => b.SelectedCategory.BuiltInCategory.Equals(BuiltInCategory.OST_Windows))))
                {
                    if (!MappedDWGLayers.Any(x => x.SelectedCategory.BuiltInCategory.Equals(BuiltInCategory.OST_Walls)))
                    {
                        // The message names doors when any door row exists and windows otherwise.
                        var elementType = MappedDWGLayers.FirstOrDefault(x => x.SelectedCategory.BuiltInCategory.Equals(BuiltInCategory.OST_Doors)) == null ? "Windows" : "Doors";
                        DwgToRevitControl.OpenSnackBar($"To create {elementType.ToLower()}, a wall layer needs to be added", ReportType.Notification);

                        if (MappedDWGLayers.Count == 1) return;
                    }
                }


                // Creation is blocked if a single-type row has no type or a multiple-type row has
                // an empty mapper set; the message names only the first such layer, checking
                // single-type rows first.
                if (MappedDWGLayers.Any(x => x.DisplayedSelectionFamilyTypeMode == FamilyTypeSelectionMode.SingleFamilyTypeSelection && x.SelectedFamilyType == null) ||
                    MappedDWGLayers.Any(x => x.DisplayedSelectionFamilyTypeMode == FamilyTypeSelectionMode.MultipleFamilyTypeSelection
                                             && !x.FamilyMapperSet.FamilyMapperOrFamilyMapperSets.Any()))
                {
                    var layerName = "";
                    if (MappedDWGLayers.Any(x => x.DisplayedSelectionFamilyTypeMode == FamilyTypeSelectionMode.SingleFamilyTypeSelection && x.SelectedFamilyType == null))
                    {
                        layerName = MappedDWGLayers
                            .FirstOrDefault(x => x.DisplayedSelectionFamilyTypeMode ==
                                                 FamilyTypeSelectionMode.SingleFamilyTypeSelection &&
                                                 x.SelectedFamilyType == null).LayerName;
                    }
                    else if (MappedDWGLayers.Any(x => x.DisplayedSelectionFamilyTypeMode == FamilyTypeSelectionMode.MultipleFamilyTypeSelection && !x.FamilyMapperSet.FamilyMapperOrFamilyMapperSets.Any()))
                    {
                        layerName = MappedDWGLayers.FirstOrDefault(x =>
                            x.DisplayedSelectionFamilyTypeMode == FamilyTypeSelectionMode.MultipleFamilyTypeSelection && !x.FamilyMapperSet.FamilyMapperOrFamilyMapperSets.Any()).LayerName;

                    }
                    DwgToRevitControl.OpenSnackBar($"Select a family type for {layerName} layer", ReportType.Notification); 
                }

                else
                {
                    // All rows are passed rather than the filtered set, since every row passed the
                    // checks above.
                    var mapping = MakeDwgMapping(MappedDWGLayers);
                    var command = new ElementsByImportInstanceLayerCommand();
                    // UpdateProgress is the callback the command uses to report progress while it
                    // runs.
                    command.Execute(UIApplication, mapping, UpdateProgress);
                    DwgToRevitControl.OpenSnackBar("Ran successfully", ReportType.Success);
                }
            });
        }

        /// <summary>
        /// Called by the command with a value and optional text; a call without text resets
        /// ProgressText to empty.
        /// </summary>
        private void UpdateProgress(double progress, string progressDisplayText = "")
        {
            ProgressValue = progress;
            ProgressText = progressDisplayText;
                
            // Runs after both properties are set, so the refresh sees the new progress value and
            // text.
            HelixUtilities.Refresh();
                
        }

        /// <summary>
        /// Makes a DWGMapping from a list of MappableDwgLayerViewModels
        /// </summary>
        private DWGMapping MakeDwgMapping(IList<MappableDWGLayerViewModel> completedMappings)
        {
            // Single-type rows without a type are skipped; multiple-type rows store their mapper
            // set instead of a single type. Parameter ids are stored as integers.
            var layers = new List<MappableDWGLayer>();
            foreach (var mappedLayerVM in completedMappings)
            {
                var mappableDwgLayer = new MappableDWGLayer(mappedLayerVM.LayerName, (int)mappedLayerVM.SelectedCategory.BuiltInCategory)
                {
                    FindCenterLine = mappedLayerVM.FindCenterLine,
                    MinimumJunctureWidth = mappedLayerVM.MinimumJunctureWidth,
                    MaximumJunctureWidth = mappedLayerVM.MaximumJunctureWidth,

                    SelectedParameterSettings = mappedLayerVM.SelectedParameterMappings.Select(v => new ParameterSetting
                    {
                        Id = v.Id.IntegerValue,
                        Value = v.Value
                    }).ToList(),

                    SelectFamilyTypeMode = mappedLayerVM.DisplayedSelectionFamilyTypeMode
                };

                if (mappedLayerVM.DisplayedSelectionFamilyTypeMode == FamilyTypeSelectionMode.SingleFamilyTypeSelection)
                {
                    var selectedFamilyType = mappedLayerVM.SelectedFamilyType;
                    if (selectedFamilyType == null)
                    {
                        continue;
                    }

                    mappableDwgLayer.SelectedFamilyTypeUniqueId = selectedFamilyType.UniqueId;
                    mappableDwgLayer.SelectedWidth = selectedFamilyType.Width;
                    mappableDwgLayer.SelectedHeight = selectedFamilyType.Height;
                }
                else
                {
                    mappableDwgLayer.FamilyTypeMapperSet = mappedLayerVM.FamilyMapperSet.SaveFamilyMapperSet();
                }

                layers.Add(mappableDwgLayer);
            }

            // The map name is the same fixed value for hub storage and for exported files.
            return new DWGMapping
            {
                MapName = "In Hub",
                LayerMappings = layers
            };
        }

        /// <summary>
        /// Replaces every mapped row with the rows read from the chosen .hlx file, then pushes them
        /// to the hub; any failure, reading included, shows one failure message.
        /// </summary>
        private void ImportMapping()
        {
            try
            {
                var dialog = new OpenFileDialog
                {
                    AddExtension = true,
                    DefaultExt = "hlx",
                    Filter = "HLX Files (*.hlx)|*.hlx",
                    CheckFileExists = true
                };

                var result = dialog.ShowDialog();
                // Cancel leaves the current rows as they are.
                if (result == DialogResult.Cancel)
                {
                    return;
                }

                var mapIo = new DwgMappingIo(dialog.FileName);
                var map = mapIo.Import();

                // Rows are cleared before the file is applied; if none of the file's layers exist
                // in this import the list ends empty and the hub update below sends nothing.
                MappedDWGLayers.Clear();
                UpdateMappingInView(map);
                UpdateMappingInHub();
                DwgToRevitControl.OpenSnackBar("Layers Imported", ReportType.Success);
            }
            catch (Exception)
            {
                DwgToRevitControl.OpenSnackBar("Import Mapping Failed", ReportType.Fail);
            }
        }

        /// <summary>
        /// Writes every mapped row to a chosen .hlx file; the dialog starts on the desktop, uses
        /// the link name without its extension as the file name, and asks before overwriting.
        /// </summary>
        private void ExportMapping()
        {
            try
            {
                var dialog = new SaveFileDialog()
                {
                    AddExtension = true,
                    DefaultExt = "hlx",
                    Filter = "HLX Files (*.hlx)|*.hlx",
                    FileName = Path.GetFileNameWithoutExtension(SelectedLinkName),
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    CreatePrompt = false,
                    OverwritePrompt = true
                };

                var result = dialog.ShowDialog();
                if (result == DialogResult.Cancel)
                {
                    return;
                }

                var mapIo = new DwgMappingIo(dialog.FileName);
                // Uses the same conversion as the hub update, so single-type rows without a type
                // are left out of the file.
                var map = MakeDwgMapping(MappedDWGLayers);
                mapIo.Export(map);

                DwgToRevitControl.OpenSnackBar("Layers Exported", ReportType.Success);
            }
            catch (Exception)
            {
                DwgToRevitControl.OpenSnackBar("Export Mapping Failed", ReportType.Fail);
            }
        }

        #endregion
        #endregion
    }
}
