// Stand-in for Mono.Android's Java bindings (Java.Lang.Object, Java.Interop.ExportAttribute): plain .NET
// objects here, since there is no Java VM behind them.
using System;

namespace Java.Lang
{
    /// <summary>Base of every bound Android object.</summary>
    public class Object : IDisposable
    {
        private bool disposed;

        /// <summary>The Java peer's handle: zero once the object is disposed.</summary>
        public IntPtr Handle => disposed ? IntPtr.Zero : new IntPtr(1);

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                Dispose(true);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Java.Interop
{
    /// <summary>Exports a method to Java under the given name (the web view's script bridge calls it).</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Java.Nio
{
    internal static class Namespace
    {
    }
}

namespace Java.Text
{
    internal static class Namespace
    {
    }
}
