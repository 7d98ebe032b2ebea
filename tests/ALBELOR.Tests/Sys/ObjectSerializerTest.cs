/*
 * NUnit tests for XmlObjectReader and XmlObjectWriter. Nested Person objects are read from
 * hand-written XML, and a Nachname with quotes, a tab, a newline and an apostrophe is written and
 * read back. A Strasse holding a second Strasse is written, and a plain Ort class goes through
 * WriteObject and ReadObject. Person and Strasse implement IXmlObjectSerializable and drive the
 * reader themselves, while Ort has only public fields.
 */
using System;
using NUnit.Framework;
using System.IO;
using System.Collections;

namespace ALBELOR.Sys
{
	[TestFixture]
	public class ObjectSerializerTest
	{
		[Test]
		public void Read()
		{
			// Vorname has no matching field in Person; the asserts cover Nachname from an
			// attribute, Alter from a child element, and the two Kinder.
			string xmldata = "<Person Nachname=\"Meyer\" Vorname=\"Norbert\">  <Alter>37</Alter><Kinder><Person Nachname=\"Schulze\" Vorname=\"Thorsten\">  <Alter>13</Alter></Person><Person Nachname=\"Schulze\" Vorname=\"Melanie\">  <Alter>10</Alter></Person></Kinder></Person>";

			StringReader sr = new StringReader(xmldata);
			XmlObjectReader r = new XmlObjectReader( sr );
			Person p = new Person();

			p.XmlRead( r );

			r.Close();

			Assert.AreEqual( "Meyer" , p.Nachname);
			Assert.AreEqual( 37 , p.Alter);
			Assert.AreEqual( 2 , p.Kinder.Count);

			// Index 1 is the second child, Melanie, with Alter 10.
			Person p2 = (Person)p.Kinder[1];

			Assert.AreEqual( 10 , p2.Alter);
		}

		private class Ort
		{
			public string OrtName;
			public string LandName;
		}

		[Test]
		public void SpecialChars()
		{
			Person p = new Person();
			// The value mixes a double quote, a semicolon, a tab, a newline and an apostrophe, all
			// of which need escaping in an XML attribute; the assert requires them to come back
			// unchanged.
			p.Nachname = "Meyer\";\t;bla\nnochnezeile'";
            
			XmlObjectWriter sw = new XmlObjectWriter();
			p.XmlWrite( sw );

			string xmldata = sw.Result;

			StringReader sr = new StringReader(xmldata);
			XmlObjectReader r = new XmlObjectReader( sr );

			Person p2 = new Person();
			p2.XmlRead( r );

			r.Close();

			Assert.AreEqual( p.Nachname , p2.Nachname);
		}

		private class Strasse : IXmlObjectSerializable
		{
			public string Name;
			public Strasse Nachfolger;

			/// <summary>
			/// Returns false whether or not the element matches, so Strasse is only ever written,
			/// never read.
			/// </summary>
			public bool XmlRead( XmlObjectReader reader )
			{
				if ( reader.IsStartElement( "strasse" ) == false )
					return false;

				return false;
			}

			public void XmlWrite( XmlObjectWriter writer )
			{
				writer.WriteStartElement("strasse");
				writer.WriteAttributeValues( this );
				writer.WriteEndElement();
			}
		}

		[Test]
		public void Write()
		{
			Strasse s1 = new Strasse();
			s1.Name = "Berliner";
			Strasse s2 = new Strasse();
			s2.Name = "Münchner";
			// s1 refers to s2 through Nachfolger, so the writer meets an object-typed field.
			s1.Nachfolger = s2;

			XmlObjectWriter writer = new XmlObjectWriter();
			s1.XmlWrite( writer );
			writer.Close();
			// The result goes only to the trace output; no assertion checks it.
			System.Diagnostics.Trace.WriteLine( writer.Result );
		}

		private class Person : IXmlObjectSerializable
		{
			public System.DateTime Geburtstag = System.DateTime.MinValue;
			public string Nachname;
			public int Alter = 0;
			public ArrayList Kinder = new ArrayList();

			public bool XmlRead( XmlObjectReader reader )
			{
				if ( reader.IsStartElement( "Person" ) == false )
					return false;

				reader.ReadAttributes( this );

				// Attributes are read first, then child elements are walked until HasElement is
				// false.
				if ( reader.MoveToElements() )
				{
					while ( reader.HasElement() )
					{
						switch ( reader.SwitchName )
						{
							// SwitchName is compared with lowercase "kinder" while the test XML
							// spells the element "Kinder"; the Kinder.Count assert relies on the
							// two matching.
							case "kinder":
								reader.ReadStartElement();
								// Child Persons are read until XmlRead returns false because the
								// next node is not a Person start element; ReadEndElement then
								// consumes the Kinder end tag.
								while( true )
								{
									Person p = new Person();
									if ( p.XmlRead( reader ) == false )
										break;
									Kinder.Add( p );
								}
								reader.ReadEndElement();
								break;
							default:
								// Other elements, such as Alter, are handed to ReadElementValue
								// with this object as the target.
								reader.ReadElementValue( this );
								break;
						}
					}
				}
				// Returns true once the Person start element has matched, with or without
				// children.
				return true;
			}

			public void XmlWrite( XmlObjectWriter writer )
			{
				writer.WriteStartElement("person");
				writer.WriteAttributeValues( this );
				writer.WriteEndElement();
			}
		}

		[Test]
		public void SimpleReadWrite()
		{
			Ort o = new Ort();
			o.OrtName = "Berlin";
			o.LandName = "Deutschland";

			XmlObjectWriter writer = new XmlObjectWriter();
			writer.WriteObject( o );

			string xmldata = writer.Result;

			StringReader sr = new StringReader(xmldata);
			XmlObjectReader r = new XmlObjectReader( sr );

			Ort o2 = new Ort();

			// Ort does not implement IXmlObjectSerializable, so this goes through ReadObject's
			// field-based path; its result is asserted before the fields are compared.
			bool success = r.ReadObject( o2 );

			Assert.IsTrue( success );

			r.Close();

			Assert.AreEqual( o.OrtName , o2.OrtName);
			Assert.AreEqual( o.LandName , o2.LandName);
		}
	}
}
