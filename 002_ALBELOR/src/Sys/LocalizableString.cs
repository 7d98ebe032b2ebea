using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using System.Linq;
using Newtonsoft.Json;

namespace ALBELOR.Sys
{
	/// <summary>
	/// Contains extensions for class LocalizableString
	/// </summary>
	public static class LocalizableStringExtension
	{
		/// <summary>
		/// Gets the text in a given language. If null, gets the string in the default language.
		/// </summary>
		public static string GetValue(this LocalizableString elem, Languages language, Languages defaultLanguage)
		{
			// An empty text counts as missing here, so "" in the requested language also falls
			// through to the default language.
			string txt = GetValue(elem, language);
			if (string.IsNullOrEmpty(txt)) txt = GetValue(elem, defaultLanguage);
			return txt;
		}

		/// <summary>
		/// Gets the text in a given language.
		/// </summary>
		public static string GetValue(this LocalizableString elem, Languages language)
		{
			if (elem == null) return null;

			LocalizableString.LocalizedString[] array = elem.Strings;
			for (int i = 0; i < array.Length; i++)
			{
				LocalizableString.LocalizedString s = array[i];
				if (s.Language == language) return s.Value;
			}
			return null;
		}

        /// <summary>
		/// Sets the text in a given language.
		/// </summary>
		public static LocalizableString SetValue(this LocalizableString elem, Languages language, string value)
		{
			LocalizableString s;
			int count;
			if (elem == null)
			{
				if (value == null) return null;
				s = new LocalizableString(1);
				count = 0;
			}
			else
			{
				count = elem.IndexOfLanguage(language);
				if (count >= 0)
				{
					// An unchanged value returns the same instance; otherwise a new instance is
					// always returned and the original array is left untouched.
					if (elem.Strings[count].Value == value) return elem;
					// Setting null removes that language's entry rather than storing a null text.
					if (value == null) return elem.RemoveAt(count);
					// Same length as before, so the existing slot at count is overwritten in the
					// copy.
					s = elem.Copy(0);
				}
				else
				{
					if (value == null) return elem;
					// A new language goes in the one extra slot at the end; for 3 entries, count
					// becomes 3 in a copy of length 4.
					count = elem.Strings.Length;
					s = elem.Copy(1);
				}
			}
			// Only one entry per language is kept, because an existing language is always replaced
			// at its index.
			s.Strings[count] = new LocalizableString.LocalizedString() { Language = language, Value = value };
			return s;
		}
	}

	/// <summary>
	/// A localizable text
	/// </summary>
	public class LocalizableString : ILocalizableString, IEnumerable<LocalizableString.LocalizedString>
	{
		/// <summary>
		/// Represents a text in one language.
		/// </summary>
		public struct LocalizedString
		{
			public Languages Language;
			public string Value;
			public override string ToString()
			{
				return "[" + Language.ToString() + "]" + Value;
			}
		}

		#region Properties

		/// <summary>
		/// Gets the texts in all languages
		/// </summary>
		internal LocalizedString[] Strings;
		#endregion

		#region Methods

		/// <summary>
		/// Converts a localizable string to a regular string
		/// </summary>
		public static implicit operator string(LocalizableString s)
		{
			return s == null ? null : s.ToString();
		}

		/// <summary>
		/// Gets the text in the current language
		/// </summary>
		public override string ToString()
		{
			return this.GetValue(Local.CurrentLanguage, Local.DefaultLanguage);
		}

		/// <summary>
		/// Gets the language codes followed by the first text, in the format:
		///		[abcd...]value
		/// </summary>
		public string GetContent()
		{
			int count = Strings.Length;
			if (count == 0) return null;

			StringBuilder text = new StringBuilder();
			text.Append("[");
			// Takes the first two letters of each enum name, e.g. German and English give
			// "[GeEn]"; this throws if a name is shorter than two characters.
			for (int i = 0; i < count; i++) text.Append(Strings[i].Language.ToString().Substring(0, 2));
			text.Append("]");
			// Only the first stored text is shown, whichever language was set first.
			text.Append(Strings[0].Value);
			return text.ToString();
		}
		/// <summary>
		/// Removes an item from the array
		/// </summary>
		internal LocalizableString RemoveAt(int removeAt)
		{
			int count = Strings.Length;
			// Precondition: removeAt is a valid index, so the new array has exactly one slot
			// fewer.
			LocalizableString s = new LocalizableString(count - 1);
			if (removeAt > 0) Array.Copy(Strings, s.Strings, removeAt);

			// Number of entries after the removed one; for 5 entries and removeAt 1, count2 is 3.
			int count2 = count - (removeAt + 1);
			if (count2 > 0) Array.Copy(Strings, removeAt + 1, s.Strings, removeAt, count2);

			return s;
		}
		/// <summary>
		/// Makes a copy of the array, with a presumed change in size
		/// </summary>
		internal LocalizableString Copy(int inc)
		{
			int count = Strings.Length;
			// With inc 1 the last slot stays default until the caller fills it; CopyTo requires
			// inc not to be negative.
			LocalizableString s = new LocalizableString(count + inc);
			Strings.CopyTo(s.Strings, 0);
			return s;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		internal LocalizableString(int count)
		{
			Strings = new LocalizedString[count];
		}
		
        /// <summary>
		/// Gets the index corresponding to a language
		/// </summary>
		internal int IndexOfLanguage(Languages language)
        {
            for(int i=0;i<Strings.Length;i++)
            {
                LocalizedString s = Strings[i];
                if (s.Language == language) return i;
            }
            return -1;
        }

		public IEnumerator<LocalizedString> GetEnumerator()
		{
			return ((IEnumerable<LocalizedString>)Strings).GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return Strings.GetEnumerator();
		}
        #endregion

        #region Construction
        /// <summary>
        /// Constructor
        /// </summary>
        public LocalizableString(IEnumerable<LocalizedString> strings)
        {
            // The sequence is copied once, so later changes to it do not affect this instance, and
            // duplicates are not removed.
            this.Strings = strings.ToArray();
        }

        /// <summary>
        /// Translation: Creates a localizable string from one or several texts.
        /// </summary>
        public static LocalizableString T(
			string en = null, string de = null, string nl = null, string es = null, string fr = null,
			string it = null, string pt = null, string ru = null, string cz = null, string sk = null,
            string ko = null, string ja = null, string zh = null)
		{
			LocalizableString s = new LocalizableString(0);
			// English is set first, so it is the text returned by GetContent whenever it is given;
			// null arguments add nothing.
			return s
                .SetValue(Languages.English, en)
                .SetValue(Languages.German, de).SetValue(Languages.Dutch, nl)
                .SetValue(Languages.Spanish, es).SetValue(Languages.French, fr).SetValue(Languages.Italian, it).SetValue(Languages.Portuguese, pt)
                .SetValue(Languages.Russian, ru)
                .SetValue(Languages.Czech, cz).SetValue(Languages.Slovak, sk)
                .SetValue(Languages.Korean, ko).SetValue(Languages.Japanese, ja).SetValue(Languages.Chinese, zh);
		}
        #endregion
    }
}
