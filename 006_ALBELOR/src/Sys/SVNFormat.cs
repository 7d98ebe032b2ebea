/*
 * Converts a plain-text Subversion log into an XML file. ReadTxt parses blocks that start with
 * "Revision:" lines into SvnEntry objects. WriteXml then writes each entry as attributes of an
 * <entry> element under <svn>, adding a processing instruction that points to svn.xsl. The
 * ArrayList returned by ReadTxt is the only data passed from the first call to the second.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

namespace ALBELOR.Sys
{
	/// <summary>
	/// svn.txt nach subversion.xml konvertieren
	/// und xslt einfügen
	/// </summary>
	public class SVNFormat
	{
		/// <summary>
		/// Each "Revision:" line opens a new entry, and Author, Date and Message lines fill the
		/// latest one, so those lines must follow a Revision line.
		/// </summary>
		public static ArrayList ReadTxt( string txtpath )
		{
			ArrayList svnList = new ArrayList();
			TextReader reader = new StreamReader( txtpath , Encoding.Default );

			SvnEntry svn = null;

			while( reader.Peek() != -1)
			{
				string line = reader.ReadLine();

				if ( line != null )
				{
					if( line.StartsWith( "Revision:" ) )
					{
						svn = new SvnEntry();
						svnList.Add( svn );
						// The label is replaced by a space and trimmed, leaving only the value,
						// for example "1234".
						svn.Revision = line.Replace("Revision:"," ").Trim();
					}
					else if( line.StartsWith( "Author:" ) )
					{
                        svn.Author = line.Replace("Author:"," ").Trim();
					}
					else if( line.StartsWith( "Date:" ) )
					{
						string date = line.Replace("Date:"," ").Trim();

						DateTime dt = DateTime.MinValue;
						// A date that cannot be parsed stays MinValue and is written as
						// "01.01.0001 00:00:00".
						DateTime.TryParse( date ,  out dt );

						svn.Date = dt.ToString("dd.MM.yyyy HH:mm:ss");
					}
					else if( line.StartsWith( "Message:" ) )
					{
						// The message runs until a "----" line followed by a "Modified :", "Added
						// :" or "Deleted :" line. That pair ends the message and is consumed, and
						// the outer loop skips the later path lines unless they start with a
						// label.
						while( reader.Peek() != -1 )
						{
							line = reader.ReadLine();

							if ( line == "----" && reader.Peek() != -1 )
							{
								line = reader.ReadLine();

								if ( line.StartsWith("Modified :" ) || line.StartsWith("Added :" ) || line.StartsWith("Deleted :" ) )
									break;

								// The "----" line itself is not kept; only the line after it is
								// appended.
								svn.Message = svn.Message + line+Environment.NewLine;
							}
							else
							{
								svn.Message = svn.Message + line+Environment.NewLine;
							}
						}

						// Strips the trailing line breaks added above; a Message with no following
						// lines stays null.
						if ( svn.Message != null )
							while( svn.Message.EndsWith( Environment.NewLine ) )
							{
								svn.Message = svn.Message.Substring( 0 , svn.Message.Length-Environment.NewLine.Length);
							}
					}
				}
			}

			return svnList;
		}

		public static void WriteXml( string xmlpath , ArrayList svnList )
		{
			// FileMode.Create replaces any existing file at xmlpath.
			System.IO.Stream xmlstream = System.IO.File.Open(xmlpath, FileMode.Create, FileAccess.Write, FileShare.Write);

			// The writer encoding matches the ISO-8859-1 declaration created below.
			Encoding encoding = Encoding.GetEncoding( "ISO-8859-1" );
			StreamWriter swr = new StreamWriter( xmlstream , encoding );

			XmlTextWriter writer = new XmlTextWriter( swr );

			writer.Formatting = Formatting.Indented;
			writer.Indentation = 2;

			XmlDocument xdoc = new XmlDocument();

			XmlDeclaration xdecl;
			xdecl = xdoc.CreateXmlDeclaration("1.0", "ISO-8859-1", "no");
			xdoc.AppendChild(xdecl);

			string source = "svn.xsl";
			// The href is relative, so the stylesheet is looked up next to the XML file.
			string data = String.Format("type='text/xsl' href='{0}'", source);
			XmlProcessingInstruction pi = xdoc.CreateProcessingInstruction("xml-stylesheet", data);
			xdoc.AppendChild(pi);

			XmlElement svnElement = xdoc.CreateElement("svn") ;

			foreach( SvnEntry svn in svnList )
			{
				XmlElement entryElement = xdoc.CreateElement("entry") ;
				entryElement.SetAttribute("Revision" , svn.Revision );
				entryElement.SetAttribute("Author" , svn.Author );
				entryElement.SetAttribute("Date" , svn.Date );
				entryElement.SetAttribute("Message" , svn.Message );

				svnElement.AppendChild(entryElement);
			}

			xdoc.AppendChild(svnElement);

			xdoc.Save( writer ) ;
			writer.Close();
			writer = null;

			swr.Close();
			swr = null;
		}


		/// <summary>
		/// Enthält Informationen eines CheckIn
		/// </summary>
		public class SvnEntry
		{
			public string Revision = null;
			public string Author = null;
			public string Date = null;
			public string Message = null;
		}
	}
}
