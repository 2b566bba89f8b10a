/*
 * Declares a define symbol and an optional description at assembly level; it can be applied many
 * times and only stores the two values.
 */
using System;

namespace DRARITEC.DefineUtils
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DeclareDefineAttribute : Attribute
    {
        public DeclareDefineAttribute(string define, string description = "")
        {
            Define = define;
            Description = description;
        }

        public string Define { get; private set; }
        public string Description { get; private set; }
    }
}
