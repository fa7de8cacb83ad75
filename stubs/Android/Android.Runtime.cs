// Stand-in for Android.Runtime (resource designer hooks, JavaList).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }

    // The binding's list that carries .NET values through Java (e.g. FilterResults.Values).
    public class JavaList<T> : Java.Lang.Object, IEnumerable<T>
    {
        readonly List<T> items;
        public JavaList(IEnumerable<T> items) { this.items = new List<T>(items); }
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
