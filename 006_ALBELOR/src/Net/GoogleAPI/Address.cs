/*
 * Holds a place either as a free-text point of interest or as street, house number, postcode,
 * city, state and country, and renders it as the Code string for a request query. The setters keep
 * the two forms exclusive: a non-null address part clears the point of interest, and a non-null
 * point of interest clears every part. Code percent-encodes each present part with Encode. Equals
 * and GetHashCode both go through Code, so two instances are equal when their rendered queries
 * match.
 */
using System;

namespace ALBELOR.Net.GoogleAPI
{
    /// <summary>
    /// Googel Address object
    /// </summary>
    public class Address : Position
    {
        private string _Street;
        public string Street
        {
            get { return this._Street; }
            set 
            {
                this._Street = value;
                // Only a non-null value clears the point of interest. Assigning null leaves it as
                // it was, and the other part setters below follow the same rule.
                if (value != null) ClearPOI();
            }
        }

        private string _HouseNo;
        public string HouseNo
        {
            get { return this._HouseNo; }
            set
            {
                this._HouseNo = value;
                if (value != null) ClearPOI();
            }
        }

        private string _Postcode;
        public string Postcode
        {
            get { return this._Postcode; }
            set
            {
                this._Postcode = value;
                if (value != null) ClearPOI();
            }
        }

        private string _City;
        public string City
        {
            get { return this._City; }
            set
            {
                this._City = value;
                if (value != null) ClearPOI();
            }
        }

        private string _State;
        public string State
        {
            get { return this._State; }
            set
            {
                this._State = value;
                if (value != null) ClearPOI();
            }
        }

        private string _Country;
        public string Country
        {
            get { return this._Country; }
            set
            {
                this._Country = value;
                if (value != null) ClearPOI();
            }
        }

        /// <summary>
        /// Clears the address.
        /// </summary>
        private void ClearAddress()
        {
            // Writes the fields directly rather than through the setters, so clearing does not run
            // ClearPOI and wipe the point of interest that is being set.
            _Street = null;
            _HouseNo = null;
            _Postcode = null;
            _City = null;
            _State = null;
            _Country = null;
        }

        private string _POI;
        public string POI
        {
            get { return this._POI; }
            set
            {
                this._POI = value;

                // Setting a point of interest discards the structured address, so the two forms
                // never hold values at once.
                if (value != null) ClearAddress();
            }
        }

        /// <summary>
        /// Clears the POI.
        /// </summary>
        private void ClearPOI()
        {
            _POI = null;
        }

        public Address(string poi)
        {
            POI = poi;
        }

        public Address(string street, string houseno, string postcode, string city)
            : this(street, houseno, postcode, city, null, null)
        {
        }
        public Address(string street, string houseno, string postcode, string city, string state)
            : this(street, houseno, postcode, city, state, null)
        {
        }
        public Address(string street, string houseno, string postcode, string city, string state, string country)
        {
            this.Street = street;
            this.HouseNo = houseno;
            this.Postcode = postcode;
            this.City = city;
            this.State = state;
            this.Country = country;
        }

        /// <summary>
        /// A text part, percent-encoded for the query, with spaces as plus signs.
        /// </summary>
        static string Encode(string part)
        {
            // Trims, then percent-encodes, then turns the %20 of spaces into plus signs, so Main
            // Street becomes Main+Street. A literal plus becomes %2B and cannot be confused with a
            // space. Callers check for null or empty first, since Trim would throw on null.
            return Uri.EscapeDataString(part.Trim()).Replace("%20", "+");
        }

        /// <summary>
        /// Gets the code for the GET request to the API.
        /// </summary>
        public string Code
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                string poi = this.POI;
                // A non-empty point of interest is the whole code, and the address parts are then
                // ignored.
                if (!string.IsNullOrEmpty(poi))
                {
                    sb.Append(Encode(poi));
                }
                else 
                {
                    string street = this.Street;
                    if (!string.IsNullOrEmpty(street))
                    {
                        sb.Append(Encode(street));

                        string houseno = this.HouseNo;
                        if (!string.IsNullOrEmpty(houseno))
                        {
                            // A house number is used only after a street; without a street it is
                            // dropped.
                            sb.Append("+");
                            sb.Append(Encode(houseno));
                        }
                    }
                    // A comma follows the street block only when a street was written. For
                    // example, street Hauptstr, house number 5, postcode 10115, city Berlin and
                    // country DE give Hauptstr+5,10115+Berlin,DE.
                    if (sb.Length > 0)
                        sb.Append(",");

                    string postcode = this.Postcode;
                    if (!string.IsNullOrEmpty(postcode))
                    {
                        sb.Append(Encode(postcode));
                        // The postcode is joined to the city with a plus, an encoded space, so a
                        // postcode without a city leaves a trailing plus.
                        sb.Append("+"); //no space
                    }
                    string city = this.City;
                    if (!string.IsNullOrEmpty(city))
                        sb.Append(Encode(city));

                    string state = this.State;
                    if (!string.IsNullOrEmpty(state))
                    {
                        // State and country are each preceded by a comma unless they start the
                        // code.
                        if (sb.Length > 0)
                            sb.Append(",");

                        sb.Append(Encode(state));
                    }

                    string country = this.Country;
                    if (!string.IsNullOrEmpty(country))
                    {
                        if (sb.Length > 0)
                            sb.Append(",");

                        sb.Append(Encode(country));
                    }
                }

                // With nothing set, the code is an empty string, not null.
                return sb.ToString();
            }
        }

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <param name="obj">The object to compare with the current instance.</param>
        /// <returns>
        /// true if <paramref name="obj"/> and this instance are the same type and represent the same value; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Any Position can be compared, and equality is decided by an ordinal, case-sensitive
            // match of the two Code strings.
            if (obj is Position == false)
                return false;

            Position pos = obj as Position;
            return string.Equals(pos.Code, this.Code);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            if (this.Code == null)
                return 0;

            // The hash comes from the same Code as Equals, so equal addresses hash equally.
            return this.Code.GetHashCode();
        }
    }
}
