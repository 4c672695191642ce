// Stand-in for Revit.Async: RunAsync hands the work to one of the Revit stand-in's external events and
// gives back a task that completes when the work has run (the caller does not wait for it).
using System;
using System.Threading.Tasks;
using Autodesk.Revit.UI;

namespace Revit.Async
{
    public static class RevitTask
    {
        public static void Initialize(UIControlledApplication application) { }

        public static void Initialize(UIApplication application) { }

        public static Task RunAsync(Action action) => RunAsync(() => { action(); return true; });

        public static Task<T> RunAsync<T>(Func<T> function)
        {
            var handler = new Handler<T>(function);
            ExternalEvent.Create(handler).Raise();
            return handler.Completion.Task;
        }

        private class Handler<T> : IExternalEventHandler
        {
            private readonly Func<T> _function;
            public readonly TaskCompletionSource<T> Completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

            public Handler(Func<T> function) { _function = function; }

            public void Execute(UIApplication app)
            {
                try { Completion.SetResult(_function()); }
                catch (Exception e) { Completion.SetException(e); }
            }

            public string GetName() => "Revit.Async";
        }
    }
}
