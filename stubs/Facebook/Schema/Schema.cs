// Stand-in for the social network API library's ("Facebook Developer Toolkit") schema types: only the
// fields the engine reads. The fields carry the FQL column names, so a row of an FQL answer
// (e.g. <user>...</user>) reads into these types with System.Xml.Serialization.XmlSerializer.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Facebook.Schema
{
    public class user
    {
        public string birthday_date;
        public string locale;
        public location current_location;
        public location hometown_location;
        public hs_info hs_info;
        public education_history education_history;
        public work_history work_history;
    }

    public class location
    {
        public string country;
    }

    public class hs_info
    {
        public int? grad_year;
        public string hs1_name;
        public string hs2_name;
    }

    public class education_history
    {
        [XmlElement("education_info")]
        public List<education_info> education_info;
    }

    public class education_info
    {
        public string name;
        public int year;
    }

    public class work_history
    {
        [XmlElement("work_info")]
        public List<work_info> work_info;
    }

    public class work_info
    {
        public string company_name;
        public string start_date;
        public location location;
    }

    public class app_info
    {
        public long app_id;
        public string canvas_name;
        public string company_name;
        public string description;
        public string display_name;
        public long monthly_active_users;
    }

    public class action_link
    {
        public string href;
        public string text;
    }
}
