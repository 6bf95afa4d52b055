/*
 * Holds one XML attribute as a name/value pair. load reads the value from an element, save appends
 * it to an element, and compare turns an older and a newer value into a DataChange or null.
 * DataObject keeps these pairs in its attribute dictionary and builds its change list from
 * compare.
 */
using System;
using System.Linq;
using System.Xml;

namespace SelvaZo
{
    public class DataAttribute
    {
        private string _field;
        // XML element attributes  <elementTag attribute="value".../>
        private string _value;

        public DataAttribute(string field, string value)
        {
            _field = field;
            _value = value;
        }

        /// <summary>
        /// The rules are: newer missing gives DELETED; equal values give null; an empty old value
        /// and a non-empty new one give ADDED; an empty new value and a non-empty old one give
        /// DELETED; anything else gives MODIFIED. Example: old "a" and new "" give DELETED.
        /// objectName is left empty, and changeDate is the time of the comparison.
        /// </summary>
        public DataChange compare(DataAttribute newer)
        {
            DataChange ret = new DataChange();

            ret.field       = _field;
            ret.objectName  = string.Empty;
            ret.oldValue.text = _value;
            ret.changeDate = DateTime.Now;
            if (newer == null)
            {
                ret.newValue.text = string.Empty;
                // this item was deleted
                ret.action = DataChange.eChangeAction.DELETED;
                return ret;
            }

            if (newer.getValue() == _value)
                // no difference
                return null;

            ret.newValue.text = newer.getValue();

            // The empty checks treat null and "" alike, but the equality check above does not. So
            // old null and new "" are unequal, match neither empty rule, and end as MODIFIED.
            if (_value == null || _value == string.Empty)
            {
                if (newer._value != null && newer._value != string.Empty)
                {
                    // this item was added
                    ret.action = DataChange.eChangeAction.ADDED;
                    return ret;
                }
            }

            if (newer._value == null || newer._value == string.Empty)
            {
                if (_value != null && _value != string.Empty)
                {
                    // this item was deleted
                    ret.action = DataChange.eChangeAction.DELETED;
                    return ret;
                }
            }

            ret.action = DataChange.eChangeAction.MODIFIED;

            return ret;
        }

        public string getValue()
        {
            return _value;
        }

        public void setValue(string value)
        {
            _value = value;
        }

        /// <summary>
        /// When the node or the attribute is missing, returns null and keeps the current value.
        /// Otherwise stores the value, turning null into empty, and returns it. Any exception is
        /// passed to Tracer.Debug and leaves the value empty.
        /// </summary>
        public string load(XmlNode xmlNode)
        {
            try
            {
                if (xmlNode == null)
                    return null;

                if (xmlNode.Attributes[_field] == null)
                    return null;

                _value = xmlNode.Attributes[_field].Value;

                if (_value == null)
                    _value = string.Empty;
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
                _value = string.Empty;
            }
            return _value;
        }

        /// <summary>
        /// Returns false only when there is no node to write to. An empty value writes nothing but
        /// still counts as success, so empty attributes never appear in the output and read back as
        /// missing.
        /// </summary>
        public bool save(XmlDocument doc, ref XmlNode xmlNode)
        {
            if (xmlNode == null)
                return false;

            XmlAttribute attrib = doc.CreateAttribute(_field);
            attrib.Value = _value;


            if (attrib.Value == string.Empty || attrib.Value  == null)
            {
                // don't save null attributes
                return true;
            }

            xmlNode.Attributes.Append(attrib);

            return true;
        }
    }
}
