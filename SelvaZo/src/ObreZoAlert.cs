/*
 * Represents one alert raised for an account: its type, subtype, severity, text details, flagged
 * words, source link, read/delete/new flags, forwarding flags and three timestamps. The UI reads
 * it through ShortDescription, LongDescription and BadWords, gets EmailSent change notifications
 * marshalled onto the application dispatcher, and sorts alerts by severity through CompareTo.
 * Clone produces an independent copy. The DataObject hooks write every field as a keyed string
 * plus one child text object per flagged word, then read them back, parsing dates from their
 * binary form and enums from their names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Threading;
using System.Diagnostics;
using SelvaZo;
using System.ComponentModel;
using Facebook.Session;
using Facebook.Rest;
using System.Windows;

namespace SelvaZo
{
    //This class represents an alert on xml
    public class ObreZoAlert : DataObject, INotifyPropertyChanged, ICloneable, IComparable
    {
        public long uid;
        public string recipients;

        private string _reason;

        public string firstName;

        public ObreZoTextObject details;

        public bool isRead;
        /// <summary>
        /// Raw flag; IsNew() also requires the insertion time to be under seven days old.
        /// </summary>
        public bool isNew;
        public bool isDeleted;

        private DateTime _creationTime;

        /// <summary>
        /// Set to the construction time in UTC and used by IsNew for the seven-day window.
        /// </summary>
        public DateTime insertionTime;

        /// <summary>
        /// DateTime.MinValue until Touch assigns a time; on load it is replaced only when a stored
        /// value parses.
        /// </summary>
        public DateTime touchTime;


        public string key;

        public ObreZoAlertType alertType;
        public ObreZoAlertSubType alertSubType;
        
        private ObreZoAlertSeverity _severity;

        /// <summary>
        /// A set, so each word is held once; BadWords hands out a list copy, and updateDataToXml
        /// writes each word as its own child object.
        /// </summary>
        public HashSet<string> badWords;
        public string sourceUrl;
        public bool forwardEmail;
        public bool forwardDevice;

        /// <summary>
        /// Nullable, so null is a third state beside true and false, but a completed
        /// updateDataFromXml leaves it true or false.
        /// </summary>
        public bool? emailSent;

        /// <summary>
        /// Only a real change raises PropertyChanged; with the lifted bool? comparison, going from
        /// null to false counts as a change.
        /// </summary>
        public bool? EmailSent
        {
            get
            {
                return emailSent;
            }
            set
            {
                if (value != emailSent)
                {
                    emailSent = value;
                    NotifyPropertyChanged(j.bv(-2096840715));
                }
            }
        }

        public long accountID;
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// forwardDevice starts true and forwardEmail false; details gets a fresh text object here,
        /// so a new alert never starts without one.
        /// </summary>
        public ObreZoAlert(long inputAccountID)
            : base(j.bv(-2096840731))
        {
            uid = 0; //This should be the FBID of the ALERT

            accountID = inputAccountID;
            details = new ObreZoTextObject(j.bv(-2096840935), true);
            _creationTime = System.DateTime.UtcNow;
            insertionTime = System.DateTime.UtcNow;
            isRead = false;
            isDeleted = false;
            badWords = new HashSet<string>();
            sourceUrl = string.Empty;
            alertSubType = ObreZoAlertSubType.NONE;

            forwardEmail = false;
            forwardDevice = true;

            emailSent = false;

            firstName = string.Empty;
            _severity = ObreZoAlertSeverity.NONE;
            recipients = string.Empty;
            isNew = true;

            touchTime = DateTime.MinValue;
        }


        //short is the message that should be bold
        public string ShortDescription
        {
            get
            {
                // Uses the type-level warning string when there is no subtype, and a subtype
                // summary built from the whole alert otherwise.
                if (alertSubType == ObreZoAlertSubType.NONE)
                {
                    return TextUtils.GetWarningStringByType(alertType, true, false);
                }
                else
                {
                    return TextUtils.getRestrictionSubTypeSummaryName(this);
                }
            }
        }

        public string LongDescription
        {
            get
            {
                return this.details.text;
            }
        }

        /// <summary>
        /// Returns a new list on each call, so callers cannot change badWords through it; the order
        /// follows the set's enumeration.
        /// </summary>
        public List<string> BadWords
        {
            get
            {
                return new List<string>(badWords);
            }
        }

        public string reason
        {
            get
            {
                return this._reason;
            }

            set
            {
                this._reason = value;
            }
        }

        public DateTime creationTime
        {
            get
            {
                return this._creationTime;
            }

            set
            {
                this._creationTime = value;
            }
        }

        public ObreZoAlertSeverity severity
        {
            get
            {
                return this._severity;
            }

            set
            {
                this._severity = value;
            }
        }

        public void Touch(DateTime touchTimeInput)
        {
            touchTime = touchTimeInput;
        }

        /// <summary>
        /// Example: an alert inserted ten days ago with isNew still true reports false, as does one
        /// whose insertion time fell back to DateTime.MinValue on load.
        /// </summary>
        public bool IsNew()
        {
            if (!isNew) return false;
            return System.DateTime.UtcNow.Subtract(insertionTime).TotalDays < 7;
        }

        /// <summary>
        /// Starts from a fresh alert for the same account and copies every field. details and the
        /// word set are rebuilt rather than shared. An empty reason, key or firstName leaves the
        /// new alert's default in place, empty words are dropped, and event subscribers are not
        /// carried over.
        /// </summary>
        public object Clone()
        {
            ObreZoAlert alert = new ObreZoAlert(accountID);
            alert.uid = uid;
            if (!string.IsNullOrEmpty(reason))
            {
                alert.reason = string.Copy(reason);
            }
            if (!string.IsNullOrEmpty(key))
            {
                alert.key = string.Copy(key);
            }

            alert.details = (ObreZoTextObject)details.Clone();

            alert.isRead = isRead;
            alert.isDeleted = isDeleted;
            alert.creationTime = creationTime;
            alert.insertionTime = insertionTime;
            alert.touchTime = touchTime;
            alert.alertType = alertType;
            alert.alertSubType = alertSubType;
            alert.sourceUrl = sourceUrl;

            alert.forwardEmail = forwardEmail;

            alert.forwardDevice = forwardDevice;

            alert.emailSent = emailSent;
            alert.severity = severity;
            if (!string.IsNullOrEmpty(firstName))
            {
                alert.firstName = string.Copy(firstName);
            }
            foreach (string word in badWords)
            {
                if (!string.IsNullOrEmpty(word))
                {
                    alert.badWords.Add(string.Copy(word));
                }
            }
            alert.recipients = recipients;
            alert.isNew = this.isNew;

            return alert;
        }

        /// <summary>
        /// Dates go through ToBinary so their DateTimeKind survives the round trip, and enums are
        /// stored by name rather than by number.
        /// </summary>
        protected internal override void updateDataToXml()
        {
            init();

            setData(j.bv(-2096851264), uid.ToString());
            setData(j.bv(-2096851163), accountID.ToString());
            setData(j.bv(-2096851566), firstName.ToString());
            setData(j.bv(-2096840768), reason);
            setData(details);
            setData(j.bv(-2096840945), isRead.ToString());
            setData(j.bv(-2096840900), isDeleted.ToString());

            setData(j.bv(-2096844223), creationTime.ToBinary().ToString());

            setData(j.bv(-2096840916), insertionTime.ToBinary().ToString());

            setData(j.bv(-2096840872), touchTime.ToBinary().ToString());

            setData(j.bv(-2096840888), key);
            setData(j.bv(-2096840894), sourceUrl);
            setData(j.bv(-2096840846), forwardEmail.ToString());
            setData(j.bv(-2096841059), forwardDevice.ToString());
            // A null emailSent writes an empty string, because a null bool? formats as empty;
            // updateDataFromXml then reads it back as false.
            setData(j.bv(-2096840715), emailSent.ToString());
            setData(j.bv(-2096840823), recipients);

            string resultAlertType = Enum.GetName(typeof(ObreZoAlertType), alertType);
            setData(j.bv(-2096841079), resultAlertType);

            string resultAlertSubType = Enum.GetName(typeof(ObreZoAlertSubType), alertSubType);
            setData(j.bv(-2096841031), resultAlertSubType);

            string resultSeverity = Enum.GetName(typeof(ObreZoAlertSeverity), severity);
            setData(j.bv(-2096841052), resultSeverity);

            // One ObreZoSimpleText child per word; updateDataFromXml rebuilds badWords from
            // exactly these children.
            foreach (string word in badWords)
            {
                ObreZoSimpleText text = new ObreZoSimpleText(j.bv(-2096840997));
                text.text = word;
                _listObjects.Add(text);
            }
        }

        /// <summary>
        /// Reads back the keys updateDataToXml wrote. uid, accountID, isRead, isDeleted and
        /// alertType throw on a value that does not parse, while the dates, forwarding flags,
        /// emailSent and severity fall back to defaults.
        /// </summary>
        protected internal override void updateDataFromXml()
        {
            uid = long.Parse(getData(j.bv(-2096851264)));
            accountID = long.Parse(getData(j.bv(-2096851163)));
            firstName = getData(j.bv(-2096851566));
            reason = getData(j.bv(-2096840768));

            getData(ref details);

            isRead = bool.Parse(getData(j.bv(-2096840945)));
            isDeleted = bool.Parse(getData(j.bv(-2096840900)));

            // Unparseable creation or insertion values become DateTime.MinValue; for insertionTime
            // this makes IsNew false.
            string value = getData(j.bv(-2096844223));
            long intCreationTime;
            if (long.TryParse(value, out intCreationTime))
            {
                creationTime = System.DateTime.FromBinary(intCreationTime);
            }
            else
            { 
                creationTime = DateTime.MinValue;
            }

            string insertValue = getData(j.bv(-2096840916));
            long intInsertionTime;
            if (long.TryParse(insertValue, out intInsertionTime))
            {
                insertionTime = System.DateTime.FromBinary(intInsertionTime);
            }
            else
            {
                insertionTime = DateTime.MinValue;
            }


            // Unlike the two dates above, a missing or bad touch value leaves touchTime unchanged,
            // which is DateTime.MinValue on a freshly constructed alert.
            string touchValue = getData(j.bv(-2096840872));
            long intTouchTime;
            if (!string.IsNullOrEmpty(touchValue) && long.TryParse(touchValue, out intTouchTime))
            {
                touchTime = System.DateTime.FromBinary(intTouchTime);
            }

            key = getData(j.bv(-2096840888));
            sourceUrl = getData(j.bv(-2096840894));

            // TryParse sets the out field to false on failure, so a missing forwardDevice value
            // reads as false even though the constructor default is true.
            bool.TryParse(getData(j.bv(-2096840846)), out forwardEmail);

            bool.TryParse(getData(j.bv(-2096841059)), out forwardDevice);

            bool wasEmailSent;
            bool.TryParse(getData(j.bv(-2096840715)), out wasEmailSent);
            emailSent = wasEmailSent;
            recipients = getData(j.bv(-2096840823));

            string resultAlertType = getData(j.bv(-2096841079));
            alertType = (ObreZoAlertType)Enum.Parse(typeof(ObreZoAlertType), resultAlertType);

            string resultAlertSubType = getData(j.bv(-2096841031));
            // Parse failures are rethrown, so an unknown subtype name fails the load.
            try
            {
                alertSubType = (ObreZoAlertSubType)Enum.Parse(typeof(ObreZoAlertSubType), resultAlertSubType);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            string resultSeverity = getData(j.bv(-2096841052));
            // An unknown severity name falls back to NONE instead of failing the load.
            try
            {
                severity = (ObreZoAlertSeverity)Enum.Parse(typeof(ObreZoAlertSeverity), resultSeverity);
            }
            catch (Exception)
            {
                severity = ObreZoAlertSeverity.NONE;
            }

            // Only exact ObreZoSimpleText children count, and each word is kept once. An exception
            // inside the loop is logged and leaves the words read so far.
            badWords.Clear();
            try
            {
                foreach (DataObject obj in _listObjects)
                {
                    if (obj.GetType() == typeof(ObreZoSimpleText))
                    {
                        ObreZoSimpleText txtObj = obj as ObreZoSimpleText;
                        if (!badWords.Contains(txtObj.text))
                        {
                            badWords.Add(txtObj.text);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            //No longer needs any XML metadata
            ClearXMLData();
        }

        /// <summary>
        /// With no subtype the tooltip comes from the type; otherwise only the subtype decides and
        /// the type is ignored. An unlisted type returns empty at once, while an unlisted subtype
        /// still passes an empty string to TextUtils.AdaptString along with the current account's
        /// user from FacebookThread.repository.
        /// </summary>
        public static string getTypeTooltip(ObreZoAlertType type, ObreZoAlertSubType subType)
        {
            string toolTipText = string.Empty;
            if (subType == ObreZoAlertSubType.NONE)
            {
                switch (type)
                {
                    case ObreZoAlertType.AGE:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipAge;
                        break;

                    case ObreZoAlertType.INTERACTION_WITH_STRANGERS:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipInteractionWithStrangers;
                        break;

                    case ObreZoAlertType.SECURITY_THREATS:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipSecurityThreats;
                        break;

                    case ObreZoAlertType.URLS:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipUrls;
                        break;

                    case ObreZoAlertType.VERBAL_ABUSE:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipInappropriateLanguage;
                        break;

                    default:
                        return string.Empty;
                }    
            }
            else
            {
                switch (subType)
                {
                    case ObreZoAlertSubType.AGE_CHANGE:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipAgeManipulation;
                        break;

                    case ObreZoAlertSubType.AGE_FAKE_ADULT:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipAgeFakeAdult;
                        break;

                    case ObreZoAlertSubType.AGE_FAKE_CHILD:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipAgeFakeChild;
                        break;

                    case ObreZoAlertSubType.AGE_FRIENDLY_ADULT:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipAgeTooFriendlyAdult;
                        break;

                    case ObreZoAlertSubType.AGE_LIMIT:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipAgeLimit;
                        break;

                    case ObreZoAlertSubType.SECURITY_THREATS_LINKS:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipSecurityThreatsLinks;
                        break;

                    case ObreZoAlertSubType.SECURITY_THREATS_UNAUTHIRIZED:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipSecurityThreatsUnautohirzed;
                        break;

                    case ObreZoAlertSubType.URLS_INAPPROPRIATE:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipUrlsInappropriate;
                        break;

                    case ObreZoAlertSubType.URLS_MALICIOUS:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipUrlsMalicious;
                        break;

                    case ObreZoAlertSubType.VERBAL_ABUSE_ON_COMMENT:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipInappropriateLanguageComment;
                        break;

                    case ObreZoAlertSubType.VERBAL_ABUSE_ON_INBOX:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipInappropriateLanguageInbox;
                        break;

                    case ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipInappropriateLanguageWall;
                        break;

                    case ObreZoAlertSubType.VERBAL_ABUSE_OTHER:
                        toolTipText = SelvaZo.Properties.Resources.ToolTipInappropriateLanguageOther;
                        break;
                }
            }

            //Get the user's username
            ObreZoMyUser myUser = FacebookThread.repository.GetMyUser(FacebookThread.CurrentAccount);
            toolTipText = TextUtils.AdaptString(toolTipText, myUser);

            return toolTipText;
        }

        /// <summary>
        /// Orders by the severity enums' underlying values, so an ascending sort puts lower values
        /// first; a non-alert argument, including null, returns 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is ObreZoAlert)
            {
                return (int)severity - (int)(obj as ObreZoAlert).severity;
            }
            return 1;
        }

        /// <summary>
        /// Runs the handler on the application dispatcher's thread and waits for it, so setting
        /// EmailSent from a worker thread blocks until the event has been delivered; the null check
        /// on PropertyChanged also happens on that thread.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            Application.Current.Dispatcher.Invoke(new ThreadStart(() => {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }));
        }
    }
}
