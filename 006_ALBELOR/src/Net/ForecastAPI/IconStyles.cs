/*
 * Defines a fixed set of named icon styles as shared static instances and finds them by text. Each
 * instance adds itself to the static List when it is constructed, so the static constructor's ten
 * instances fill List in declaration order. GetStyle scans that list and returns the first style
 * whose Name or Code matches the text without regard to case.
 */
using System;
using System.Collections.Generic;


namespace ALBELOR.Net.ForecastAPI
{
    public class IconStyles
    {
        public static List<IconStyles> List;

        public static IconStyles Default;
        public static IconStyles Smiley;
        public static IconStyles Generic;
        public static IconStyles OldSchool;
        public static IconStyles Cartoon;
        public static IconStyles Mobile;
        public static IconStyles Simple;
        public static IconStyles Contemporary;
        public static IconStyles Helen;
        public static IconStyles Incredible;



        private string _Name;
        public string Name
        {
            get { return _Name; }
        }

        private string _Code;
        public string Code
        {
            get { return _Code; }
        }

        static IconStyles()
        {
            Default = new IconStyles("Default", "Default");
            Smiley = new IconStyles("Smiley", "Smiley");
            Generic = new IconStyles("Generic", "Generic");
            OldSchool = new IconStyles("OldSchool", "Old School");
            Cartoon = new IconStyles("Cartoon", "Cartoon");
            Mobile = new IconStyles("Mobile", "Mobile");
            Simple = new IconStyles("Simple", "Simple");
            Contemporary = new IconStyles("Contemporary", "Contemporary");
            Helen = new IconStyles("Helen", "Helen");
            Incredible = new IconStyles("Incredible", "Incredible");

            // By this point the first instance constructor has already created List, so this
            // branch does not run for the instances made above.
            if (List == null)
            {
                List = new List<IconStyles>();
            }
        }

        public IconStyles(string name, string code)
        {
            if (List == null)
           {
               List = new List<IconStyles>();
           }

            // Any instance created elsewhere is registered too, so GetStyle can return it as well.
            List.Add(this);

            _Name = name;
            _Code = code;
           
        }

        public static IconStyles GetStyle(string stylename)
        {
            // Null or empty text returns null without scanning.
            if (String.IsNullOrEmpty(stylename))
                return null;

            foreach (IconStyles style in List)
            {
                if(style == null)
                    continue;

                // Both names count, so OldSchool and Old School find the same style.
                if (String.Compare(style.Name, stylename, true) == 0 ||
                   String.Compare(style.Code, stylename, true) == 0)
                    return style;
            }

            return null;
        }

        public override string ToString()
        {
            return Name;
        }
        
    }
}
