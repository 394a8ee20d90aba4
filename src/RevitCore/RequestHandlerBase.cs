using Autodesk.Revit.UI;

namespace RevitCore
{
    /// <summary>
    /// Runs a request in Revit's API context: Raise keeps the argument and raises the external
    /// event, and Revit then calls Execute with it. It must be made in such a context, as OnStartup
    /// is.
    /// </summary>
    public abstract class RequestHandlerBase<T> : IExternalEventHandler
    {
        private readonly ExternalEvent _event;
        private T _arg;

        protected RequestHandlerBase()
        {
            _event = ExternalEvent.Create(this);
        }

        public void Raise(T arg)
        {
            _arg = arg;
            _event.Raise();
        }

        public void Execute(UIApplication app) => Execute(app, _arg);

        public abstract void Execute(UIApplication uiApp, T arg);

        public string GetName() => GetType().Name;
    }
}
