// Stand-in for the Revit API (RevitAPI.dll): document and failure events, and the failures accessor.
// No failure is ever posted here: each commit hands its handlers an accessor over no messages.
// Revit can't be had here.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum FailureSeverity { None = 0, Warning = 1 }
    public enum FailureProcessingResult { Continue = 0, ProceedWithRollBack = 1 }
    public enum FailureResolutionType { Invalid = -1, Default = 0, MoveElements = 1, DeleteElements = 2, SkipElements = 3, UnlockConstraints = 4, DetachElements = 5, QuitEditMode = 6, UnlockConstraintsAndDeleteDuplicates = 7, Others = 100 }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureDefinitionId
    {
    }

    public class FailureMessageAccessor
    {
        private FailureResolutionType _resolution = FailureResolutionType.Default;
        internal string Description { get; }
        internal FailureSeverity Severity { get; }
        public FailureDefinitionId GetFailureDefinitionId() => new FailureDefinitionId();
        public string GetDescriptionText() => Description;
        public FailureSeverity GetSeverity() => Severity;
        public bool HasResolutions() => false;
        public FailureResolutionType GetCurrentResolutionType() => _resolution;
        public void SetCurrentResolutionType(FailureResolutionType type) => _resolution = type;
    }

    public class FailuresAccessor
    {
        private readonly List<FailureMessageAccessor> _messages = new List<FailureMessageAccessor>();
        public IList<FailureMessageAccessor> GetFailureMessages() => _messages.ToArray();
        public void DeleteWarning(FailureMessageAccessor message) => _messages.Remove(message);
        public bool IsFailureResolutionPermitted(FailureMessageAccessor message, FailureResolutionType type) => false;
        public void ResolveFailure(FailureMessageAccessor message) =>
            throw new Exceptions.InvalidOperationException("The failure has no resolution.");
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class RevitAPIEventArgs : EventArgs { }

    public class FailuresProcessingEventArgs : RevitAPIEventArgs
    {
        private readonly FailuresAccessor _accessor;
        internal FailuresProcessingEventArgs(FailuresAccessor accessor) { _accessor = accessor; }
        public FailuresAccessor GetFailuresAccessor() => _accessor;
    }

    public class DocumentClosingEventArgs : RevitAPIEventArgs
    {
        internal DocumentClosingEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentOpenedEventArgs : RevitAPIEventArgs { }

    public class DocumentClosedEventArgs : RevitAPIEventArgs { }
    public class DocumentSavedEventArgs : RevitAPIEventArgs { }
    public class DocumentSavedAsEventArgs : RevitAPIEventArgs { }
    public class ProgressChangedEventArgs : RevitAPIEventArgs { }
    public class ApplicationInitializedEventArgs : RevitAPIEventArgs { }
}
