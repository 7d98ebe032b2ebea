/*
 * Declares three marker attributes for methods and JSFunc, which pairs a script string with a
 * unique ID; NodeTrace skips stack frames whose method carries HiddenAttribute.
 */
using System;

namespace ALBELOR.UI.React
{
    [AttributeUsage(AttributeTargets.Method)]
    public class HiddenAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class PermutationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class PermutationGeneratedAttribute : Attribute
    {
    }

    public class JSFunc
    {
        private static int _NextID = 1;
        public readonly int ID;
        public readonly string Code;
        public static int GetGetNextID()
        {
            // Interlocked keeps IDs unique across threads; since the counter starts at 1 and the
            // incremented value is returned, the first ID handed out is 2.
            return System.Threading.Interlocked.Increment(ref _NextID);
        }
        public JSFunc(string code)
        {
            this.ID = GetGetNextID();
            this.Code = code;
        }
    }
}
