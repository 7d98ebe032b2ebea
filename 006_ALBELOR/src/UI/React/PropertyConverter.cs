/*
 * Provides the default conversion between a property value and its string form, returning the
 * string unchanged on the way in and ToString on the way out, plus empty change hooks for
 * subclasses to override; Error is one shared instance of its own class.
 */
namespace ALBELOR.UI.React
{
    public class PropertyConverter
    {
        public class ErrorClass { }
        public static object Error = new ErrorClass();
        public virtual object ConvertFromString(string s)
        {
            return s;
        }

        public virtual string ConvertToString(object instance)
        {
            return instance?.ToString();
        }

        public virtual void OnPropertyChanging(object @object, string propertyName, object originalValue, object value) { }
        public virtual void OnPropertyChanged(object @object, string propertyName, object originalValue, object value) { }
    }
}
