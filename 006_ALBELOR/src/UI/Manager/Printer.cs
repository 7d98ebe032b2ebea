/*
 * Plain data holders for printers and page setup; Printer.ToString shows the printer name and
 * appends " *" for the default printer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ALBELOR.UI.Manager
{
    public class PageInfo
    {
        public Scalings Scaling;
        public Size Size;
        public string Name;
    }

    public class PrinterList : List<Printer>
    { }
    //---------------------------------------------------------------------------
	public class Printer
	{
        public String Name;
        public Boolean IsDefault;
        public String Settings;
        public string Id;

		public override string ToString()
		{
			return Name + (IsDefault ? " *" : String.Empty);
		}
	}
}
