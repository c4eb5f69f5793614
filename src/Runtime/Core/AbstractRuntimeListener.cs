namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// A part that the runtime tells when it starts, refreshes its configuration and stops. The
    /// runtime creates every non-abstract subclass that an assembly it loads holds.
    /// </summary>
    public abstract class AbstractRuntimeListener
    {
        public abstract void OnStart(RuntimeEventArgs e);

        public abstract void OnRefresh(RuntimeEventArgs e);

        public abstract void OnStop(RuntimeEventArgs e);
    }
}
