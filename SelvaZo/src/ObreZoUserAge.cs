/*
 * Keeps a user's age data: a birthday and its derived age, estimated and real birthdays with their
 * ages, and the years of high school, higher education and first job, plus a job count.
 * getAgeByDate turns a date into whole years measured against the current clock. updateDataFromXml
 * uses it to recompute all three ages from the stored dates instead of reading stored ages. A
 * birthdayDate of five characters or fewer counts as giving no usable birthday, and then both
 * saving and loading set birthday to MinValue and age to -1.
 */
using System;

namespace SelvaZo
{
    public class ObreZoUserAge : DataObject, ICloneable
    {
        public ObreZoUserAge()
            : base("user_age")
        {
            // Empty text counts as too short, so a new object is saved with age -1.
            birthdayDate = String.Empty;
            birthday = DateTime.MinValue;
            yearHighSchool = 0;
            yearHigherEducation = 0;
            yearFirstJob = 0;
            jobCount = 0;
        }

        public string birthdayDate;
        public int realAge;
        public int yearHighSchool;
        public int yearHigherEducation;
        public int yearFirstJob;
        public int jobCount;
        public DateTime birthday;
        public DateTime estimatedBirthday;
        public DateTime realBirthday;
        private int ageValue;

        public int age
        {
            get
            {
                return ageValue;
            }
            set
            {
                ageValue = value;
            }
        }
        private int estimatedAgeValue;

        public int estimatedAge
        {
            get
            {
                return estimatedAgeValue;
            }
            set
            {
                estimatedAgeValue = value;
            }
        }

        #region ICloneable Members

        public object Clone()
        {
            ObreZoUserAge newObj = new ObreZoUserAge();
            newObj.age = this.age;
            newObj.estimatedAge = this.estimatedAge;
            newObj.realAge = this.realAge;
            newObj.yearHighSchool = this.yearHighSchool;
            newObj.yearHigherEducation = this.yearHigherEducation;
            newObj.yearFirstJob = this.yearFirstJob;
            newObj.jobCount = this.jobCount;
            // The ToBinary round trip gives an equal value with the same Kind; the other DateTime
            // fields are copied directly with the same effect.
            newObj.birthday = DateTime.FromBinary(birthday.ToBinary());

            newObj.estimatedBirthday = this.estimatedBirthday;
            newObj.realBirthday = this.realBirthday;
            newObj.birthdayDate = this.birthdayDate;

            return newObj;
        }

        #endregion

        /// <summary>
        /// Returns -1 for MinValue and for any date in the current calendar year. Otherwise it
        /// takes the year difference and subtracts one when this year's birthday has not arrived
        /// yet: a gap of 14 years, with the current month 3 and a birth month of 5, gives 13.
        /// </summary>
        public static int getAgeByDate(DateTime date)
        {
            int age = -1;
            if (date == DateTime.MinValue)
                return age;

            if (date.Year == DateTime.Today.Year)
            {
                age = -1;
            }
            else
            {
                age = DateTime.Now.Year - date.Year;
                if ((DateTime.Now.Month < date.Month) || (DateTime.Now.Month == date.Month && DateTime.Now.Day < date.Day))
                {
                    age--;
                }
            }
            return age;
        }

        /// <summary>
        /// Subtracts whole years from now and keeps the time of day, so age 13 gives the current
        /// date and time 13 years earlier.
        /// </summary>
        public static DateTime getBirthdayByAge(int age)
        {
            return DateTime.Now.AddYears(-1 * age);
        }

        protected internal override void updateDataToXml()
        {
            init();
            // The estimated and real ages are written here but are not read back; loading derives
            // them from the saved dates.
            setData("estimated_age", this.estimatedAge.ToString());
            setData("real_age", this.realAge.ToString());
            setData("year_high_school", this.yearHighSchool.ToString());
            setData("year_higher_education", this.yearHigherEducation.ToString());
            setData("year_first_job", this.yearFirstJob.ToString());
            setData("job_count", this.jobCount.ToString());

            // Saving also changes this object: with a short birthdayDate, the in-memory birthday
            // and age are reset before they are written.
            if (birthdayDate.Length <= 5)
            {
                birthday = DateTime.MinValue;
                age = -1;
            }
            setData("age", age.ToString());
            setData("birthday", this.birthday.ToBinary().ToString());
            setData("birthday_date", this.birthdayDate);

            setData("estimated_bday", this.estimatedBirthday.ToBinary().ToString());
            setData("real_bday", this.realBirthday.ToBinary().ToString());
        }

        protected internal override void updateDataFromXml()
        {
            // Each Int32.Parse and Int64.Parse below throws on a value that is not a number, which
            // ends the load at that field.
            this.yearHighSchool = Int32.Parse(getData("year_high_school"));
            this.yearHigherEducation = Int32.Parse(getData("year_higher_education"));
            this.yearFirstJob = Int32.Parse(getData("year_first_job"));
            this.jobCount = Int32.Parse(getData("job_count"));

            this.birthdayDate = getData("birthday_date");
            if (birthdayDate.Length <= 5)
            {
                birthday = DateTime.MinValue;
                age = -1;
            }
            else
            {
                // The birthday tag is read only when birthdayDate is long enough.
                this.birthday = DateTime.FromBinary(Int64.Parse(getData("birthday")));
                age = getAgeByDate(birthday);
            }

            this.estimatedBirthday = DateTime.FromBinary(Int64.Parse(getData("estimated_bday")));
            this.realBirthday = DateTime.FromBinary(Int64.Parse(getData("real_bday")));
            // A stored 0 decodes to MinValue, which getAgeByDate maps to -1.
            this.estimatedAge = getAgeByDate(estimatedBirthday);
            this.realAge = getAgeByDate(realBirthday);

            ClearXMLData();
        }
    }
}
