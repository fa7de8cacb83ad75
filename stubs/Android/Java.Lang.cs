// Stand-in for the Java.Lang binding types the app uses (written from the app's calls).
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { }
    }

    public interface ICharSequence : IDisposable { }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    // Wraps a plain value handed out where the binding gives a Java object (adapter items).
    class Boxed : Object, ICharSequence
    {
        readonly object value;
        public Boxed(object value) { this.value = value; }
        public override string ToString() => value?.ToString() ?? "";
    }
}
