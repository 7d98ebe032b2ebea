namespace ALBELOR.Sys
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Runs the action on the object and returns the object, for use inside an expression.
        /// </summary>
        public static T Also<T>(this T obj, Action<T> action)
        {
            action(obj);
            return obj;
        }

        /// <summary>
        /// The text when the flag is set, else an empty string.
        /// </summary>
        public static string AsString(this bool flag, string text)
        {
            return flag ? text : string.Empty;
        }
    }
}
