/*
 * Turns an ObreZoUserAge into a tooltip line by filling the estimated-age resource template with
 * one label, chosen by comparing the stated age with the estimated age. Null or any other input
 * gets the not-available label.
 */
using System;
using System.Windows.Data;

using SelvaZo;

namespace MelteDex.Infrastructure
{
    public class EstimatedAgeToStringConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            String noAge = String.Format(Properties.Resources.UI_User_Tooltip_Estimated_Age, Properties.Resources.UI_User_Tooltip_NA);

            if (value == null)
                return noAge;

            // This is an exact type check, so a subclass of ObreZoUserAge also falls back to the
            // not-available text.
            if (value.GetType() != typeof(ObreZoUserAge))
                return noAge;

            ObreZoUserAge currAge = value as ObreZoUserAge;

            // With no stated age, the estimate alone picks a bucket: 18 and up is adult, 13 to 17
            // is teen, and 1 to 12 is child.
            if (currAge.age <= 0)
            {
                if (currAge.estimatedAge <= 0)
                    return noAge;
                else if (currAge.estimatedAge >= 18)
                    return String.Format(Properties.Resources.UI_User_Tooltip_Estimated_Age, Properties.Resources.UI_User_Tooltip_Estimated_Age_Adult);
                else if (currAge.estimatedAge > 12)
                    return String.Format(Properties.Resources.UI_User_Tooltip_Estimated_Age, Properties.Resources.UI_User_Tooltip_Estimated_Age_Teen);
                else
                    return String.Format(Properties.Resources.UI_User_Tooltip_Estimated_Age, Properties.Resources.UI_User_Tooltip_Estimated_Age_Child);
            }
            else
            {
                if (currAge.estimatedAge <= 0)
                    return noAge;

                // A gap of at most one year either way counts as a match, e.g. age 30 with an
                // estimate of 29 or 31.
                int diff = Math.Abs(currAge.age - currAge.estimatedAge);
                if (diff <= 1)
                    return String.Format(Properties.Resources.UI_User_Tooltip_Estimated_Age, Properties.Resources.UI_User_Tooltip_Estimated_Age_Match);
                else
                {
                    // A stated age below the estimate yields the older label.
                    if (currAge.age < currAge.estimatedAge)
                        return String.Format(Properties.Resources.UI_User_Tooltip_Estimated_Age, Properties.Resources.UI_User_Tooltip_Estimated_Age_Older);
                    else
                    {
                        // A stated age more than five above the estimate yields the younger label,
                        // and a gap of two to five shows not available: age 30 with estimate 24
                        // gives younger, and with estimate 27 gives not available.
                        if (currAge.age > currAge.estimatedAge + 5)
                            return String.Format(Properties.Resources.UI_User_Tooltip_Estimated_Age, Properties.Resources.UI_User_Tooltip_Estimated_Age_Younger);
                        else
                            return String.Format(Properties.Resources.UI_User_Tooltip_Estimated_Age, Properties.Resources.UI_User_Tooltip_NA);
                    }
                }
            }
        }

        /// <summary>
        /// The converter works one way only, and calling this throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
