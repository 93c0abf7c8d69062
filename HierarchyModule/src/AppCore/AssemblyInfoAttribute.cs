/*
 * Declares an internal attribute that takes a string argument, discards it and holds no state.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace AppCore
{
    internal class AssemblyInfoAttribute : Attribute
    {
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Dummy class.")]
        public AssemblyInfoAttribute(string str) { }
    }
}
