/*
 * Keeps counters for one alert type and takes the alert type from the element's tag name. Saving
 * writes the type by name and the three counters as text. Loading parses the type back, which
 * throws on an unknown name, and reads the counters with TryParse, which does not throw on bad
 * numbers.
 */
using System;

namespace SelvaZo
{
    public class ObreZoWarningStats : DataObject
    {
        public ObreZoWarningStats(string tagname)
            : base(tagname)
        {
            // The tag name must match a ObreZoAlertType name, or construction throws.
            alertType = (ObreZoAlertType)Enum.Parse(typeof(ObreZoAlertType), tagname);
            counter = 0;
            // Starts at -1, while the other two counters start at 0.
            firstScanCounter = -1;
            impressionCounter = 0;
        }

        public ObreZoAlertType alertType;
        public int counter;
        public int firstScanCounter;
        public int impressionCounter;

        protected internal override void updateDataToXml()
        {
            init();
            setData("alert_type", Enum.GetName(typeof(ObreZoAlertType), alertType));
            setData("counter", counter.ToString());
            setData("first_scan_counter", firstScanCounter.ToString());
            setData("impression_counter", impressionCounter.ToString());
        }

        protected internal override void updateDataFromXml()
        {
            // Throws when the stored name is not an ObreZoAlertType member; the enum type is taken
            // from the current field's value.
            this.alertType = (ObreZoAlertType)Enum.Parse(
                this.alertType.GetType(), this.getData("alert_type"));
            // TryParse sets the field to 0 when the text is not a number, so a bad first-scan
            // counter becomes 0 instead of its initial -1.
            int.TryParse(getData("counter"), out counter);
            int.TryParse(getData("first_scan_counter"), out firstScanCounter);
            int.TryParse(getData("impression_counter"), out impressionCounter);
            ClearXMLData();
        }
    }
}
