/*
 * Holds a postal-style location in five string parts, with its XML element named by the tag passed
 * in, so the same type can serve several location fields. ToString joins the non-empty parts in
 * the order street, city, zip, state, country, separated by commas. IsEmpty reports whether every
 * part is null or empty. Clone copies each non-null part, and the XML methods map each part to a
 * fixed location_ tag.
 */
using System;

namespace SelvaZo
{
    public class ObreZoUserLocation : DataObject, ICloneable
    {
        public string country;
        public string state;
        public string city;
        public string street;
        public string zip;

        /// <summary>
        /// The parts start as empty strings, so IsEmpty is true and ToString is empty until a part
        /// is set.
        /// </summary>
        public ObreZoUserLocation(string tagName)
        {
            _tagName = tagName;
            country = string.Empty;
            state = string.Empty;
            city = string.Empty;
            street = string.Empty;
            zip = string.Empty;
        }

        public bool IsEmpty()
        {
            return (string.IsNullOrEmpty(country) &&
                string.IsNullOrEmpty(state) &&
                string.IsNullOrEmpty(city) &&
                string.IsNullOrEmpty(street) &&
                string.IsNullOrEmpty(zip));
        }

        /// <summary>
        /// Parts are appended in order, with a comma and space only between present parts: with
        /// street empty, city Lyon and country France the result is Lyon, France, and with all
        /// parts empty it is an empty string.
        /// </summary>
        public override string ToString()
        {
            string result = string.Empty;

            if (street != null && street != string.Empty)
                result += street;

            if (city != null && city != string.Empty)
            {
                if (result != string.Empty)
                    result += ", ";
                result += city;
            }

            if (zip != null && zip != string.Empty)
            {
                if (result != string.Empty)
                    result += ", ";
                result += zip;
            }

            if (state != null && state != string.Empty)
            {
                if (result != string.Empty)
                    result += ", ";
                result += state;
            }

            if (country != null && country != string.Empty)
            {
                if (result != string.Empty)
                    result += ", ";
                result += country;
            }

            return result;
        }

        #region ICloneable Members

        public object Clone()
        {
            // A null part is not copied and stays at the constructor's empty string, so the clone
            // has an empty string where this object had null.
            ObreZoUserLocation result = new ObreZoUserLocation(this._tagName);

            if (this.country != null)
                result.country = string.Copy(this.country);

            if (this.state != null)
                result.state = string.Copy(this.state);

            if (this.city != null)
                result.city = string.Copy(this.city);

            if (this.street != null)
                result.street = string.Copy(this.street);

            if (this.zip != null)
                result.zip = string.Copy(this.zip);

            return result;
        }

        #endregion

        protected internal override void updateDataToXml()
        {
            init();
            setData("location_country", this.country);
            setData("location_state", this.state);
            setData("location_city", this.city);
            setData("location_street", this.street);
            setData("location_zip", this.zip);
        }

        protected internal override void updateDataFromXml()
        {
            // Values are assigned as getData returns them; IsEmpty and ToString both treat a null
            // part as absent.
            this.country = getData("location_country");
            this.state = getData("location_state");
            this.city = getData("location_city");
            this.street = getData("location_street");
            this.zip = getData("location_zip");
            ClearXMLData();
        }
    }
}
