/*
 * Declares an attribute whose constructor accepts and discards a string.
 */
using System;

namespace AppResources
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
