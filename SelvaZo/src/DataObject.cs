/*
 * Base of an XML-backed object tree. While an object is being written or read, its data sits in
 * three containers: attributes by name, named children by tag, and an ordered list of unnamed
 * children, plus element text. To save, a subclass's updateDataToXml fills the containers from its
 * fields and save turns them into an XmlElement. To load, load rebuilds the containers from an
 * element, creating each child from its 'type' attribute, and updateDataFromXml then copies them
 * into fields. ClearXMLData drops the containers afterwards, so init must run before they are used
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SelvaZo
{
    public abstract class DataObject
    {
        /// <summary>
        /// Maps attribute name to attribute. init always seeds 'type', which load later switches on
        /// to pick each child's class.
        /// </summary>
        protected internal Dictionary<string, DataAttribute> _dictAttributes;
        /// <summary>
        /// Children keyed by element name, one per name. A later setData with the same tag replaces
        /// the entry, and a duplicate name in load keeps the first.
        /// </summary>
        protected Dictionary<string, DataObject> _dictObjects;
        /// <summary>
        /// Children kept in document order; repeated element names are allowed here.
        /// </summary>
        protected List<DataObject> _listObjects;
        /// <summary>
        /// Element name used by save. load replaces it with the parsed element's name, and the
        /// getData(ref) overloads look children up by it.
        /// </summary>
        protected internal string _tagName;
        /// <summary>
        /// Message of the last exception caught in save or load; init resets it to empty.
        /// </summary>
        protected string _error;
        internal string _textNode;
        public string getError()
        {
            return this._error;
        }

        protected internal abstract void updateDataToXml();

        protected internal abstract void updateDataFromXml();

        public DataObject()
        {
            // _tagName stays null here until load sets it from an element.
            init();
        }

        public DataObject(string name)
        {
            _tagName = name;
            init();
        }

        /// <summary>
        /// Replaces every container rather than clearing it, so it also works after ClearXMLData
        /// has set them to null. Subclass updateDataToXml methods call it first, which throws away
        /// anything left from an earlier fill.
        /// </summary>
        public void init()
        {
            this._dictAttributes = new Dictionary<string, DataAttribute>();
            this._dictObjects = new Dictionary<string, DataObject>();
            this._listObjects = new List<DataObject>();

            this._error = string.Empty;
            this._textNode = string.Empty;
            // The tag comes from the runtime class: a DataChange gets 'Change' and an
            // ObreZoCategory gets 'Category'.
            DataAttribute dataAttrib = new DataAttribute("type", TypeTag(this.GetType().Name));
            this._dictAttributes.Add("type", dataAttrib);
        }

        /// <summary>
        /// The type tag that load switches on: the class name without "ObreZo", or the older
        /// tag listed here. For example ObreZoID gives "ID" and ObreZoTextObject gives "Chat".
        /// </summary>
        private static readonly Dictionary<string, string> typeTags = new Dictionary<string, string> {
            { "ObreZoFriendship", "FriendshipAction" }, { "ObreZoPolicyAction", "Policy" }, { "ObreZoUserActivity", "Activity" },
            { "BlockedThread", "OwnerStats" }, { "ObreZoTextList", "Comment" }, { "ObreZoUserAffiliation", "Affiliation" },
            { "ObreZoUserLocation", "PersonalNote" }, { "ObreZoUserAge", "Age" }, { "ObreZoFamiliarity", "FriendshipInfo" },
            { "ObreZoTextObject", "Chat" }, { "ObreZoUrlID", "URLID" }, { "DataChange", "Change" } };

        /// <summary>
        /// Looks in the table first, then strips the prefix. 'ObreZoCategory' loses its
        /// six-character prefix and becomes 'Category'. A name without the prefix, such as
        /// 'BrowseAction', is returned as it is.
        /// </summary>
        internal static string TypeTag(string className)
        {
            string tag;
            if (typeTags.TryGetValue(className, out tag))
                return tag;
            return className.StartsWith("ObreZo") ? className.Substring(6) : className;
        }

        // Attribute and element names shared by the data classes.
        public const string nextProcessTime = "next_process_time";
        public const string firstTime = "first_time";
        public const string url = "url";
        public const string siteCheckLastTime = "site_check_last_time";
        protected const string obreZoUrlData = "url_data";
        protected const string obreZoUser = "user";
        // load creates a location only under these two names.
        protected const string obreZoLocationCurrent = "CompanyName";
        protected const string obreZoLocationHometown = "CollegeName";
        protected const string obreZoUserData_company = "companies";
        protected const string obreZoUser_education = "education";

        /// <summary>
        /// The element text of this object.
        /// </summary>
        protected internal string xmlValue
        {
            get { return _textNode; }
            set { _textNode = value; }
        }

        /// <summary>
        /// Counts the whole string as one key, not word by word. It skips null or empty text, text
        /// starting with 'http:', text longer than 50 characters, and text with more than five
        /// space-separated pieces. Example: 'red car' adds one to the key 'red car', while 'a b c d
        /// e f' has six pieces and is skipped. Double spaces create empty pieces that also count
        /// toward the five.
        /// </summary>
        private void extractWordFreq(string str, Dictionary<string, int> freqDict)
        {
            if (String.IsNullOrEmpty(str) || str.StartsWith("http:") || str.Length > 50)
                return;

            string[] tokens = str.Split(' ');

            if (tokens.Length > 5)
                return;

            if (freqDict.ContainsKey(str))
                freqDict[str]++;
            else
                freqDict[str] = 1;
        }

        /// <summary>
        /// Fills the containers, adds text from named children, list children and attributes to
        /// freqDict, then clears the containers again. Returns false after passing any exception to
        /// Tracer.Debug; counts already added stay in freqDict.
        /// </summary>
        public virtual bool ExtractWordFreq(Dictionary<string, int> freqDict)
        {
            try
            {
                updateDataToXml();

                // This loop depends on the updateDataToXml call above, because an earlier
                // ClearXMLData may have left the containers null.
                foreach(KeyValuePair<string, DataObject> keyValuePair in _dictObjects)
                {
                    // Children under these names, including location data stored under
                    // obreZoLocationCurrent, add nothing.
                    switch (keyValuePair.Key)
                    {
                        case "URLContext":
                        case obreZoLocationCurrent:
                        case "type":
                        case "AccountPolicy":
                            continue;
                        default:
                            // extract words
                            if (keyValuePair.Value.GetType() == typeof(ObreZoTextObject))
                                extractWordFreq(((ObreZoTextObject)keyValuePair.Value).text, freqDict);
                            else
                            {
                                if (keyValuePair.Value.GetType() == typeof(ObreZoUserLocation))
                                {
                                    break;
                                }

                                keyValuePair.Value.ExtractWordFreq(freqDict);
                            }

                            break;
                    }
                }

                // Every list child is taken, with no name filter.
                foreach(DataObject item in _listObjects)
                {
                    if (item.GetType() == typeof(ObreZoTextObject))
                        extractWordFreq(((ObreZoTextObject)item).text, freqDict);
                    else
                        item.ExtractWordFreq(freqDict);
                }

                foreach (KeyValuePair<string, DataAttribute> keyValuePair in _dictAttributes)
                {
                    // Skips the type tag, ids, policies and empty values. Further down it also
                    // skips any value that parses as a bool, an integer or a date, so only free
                    // text is counted.
                    switch (keyValuePair.Key)
                    {
                        case "type":
                        case "id":
                        case "AccountPolicy":
                            continue;
                    }

                    if (String.IsNullOrEmpty(keyValuePair.Value.getValue()))
                        continue;

                    // For ObreZoUser the 'name' value adds the part after the first space and
                    // then, further down, the full value as well: 'x y z' adds 'y z' and 'x y z'.
                    // A name with no space, or with its only space at the end, adds just the full
                    // value. 'Gender' is skipped.
                    if (this.GetType() == typeof(ObreZoUser))
                    {
                        if (keyValuePair.Key == "name")
                        {
                            string fullName = keyValuePair.Value.getValue();
                            int space = fullName.IndexOf(' ');
                            if (space > 0 && space + 1 < fullName.Length)
                                extractWordFreq(fullName.Substring(space + 1), freqDict);
                        }
                        else
                        {
                            if (keyValuePair.Key == "Gender")
                                continue;
                        }
                    }

                    string value = keyValuePair.Value.getValue();
                    bool boolVal;
                    if (Boolean.TryParse(value, out boolVal))
                        continue;

                    long longVal;
                    if (long.TryParse(value, out longVal))
                        continue;

                    DateTime dateVal;
                    if (DateTime.TryParse(value, out dateVal))
                        continue;

                    extractWordFreq(keyValuePair.Value.getValue(), freqDict);
                }
                ClearXMLData();
                return true;
            }
            catch (Exception ex)
            {
                ClearXMLData();
                Tracer.Debug(ex);
                return false;
            }
        }

        /// <summary>
        /// Recursively empties and nulls every container and the text. After this, getData and
        /// setData fail until init runs again. Calling it twice does no harm, because each
        /// container is checked for null first.
        /// </summary>
        public void ClearXMLData()
        {
            try
            {
                if (this._dictAttributes != null)
                {
                    _dictAttributes.Clear();
                    _dictAttributes= null;
                }
                if (this._dictObjects != null)
                {
                    foreach(DataObject obj in _dictObjects.Values)
                    {
                        obj.ClearXMLData();
                    }
                    _dictObjects.Clear();
                    _dictObjects =null;
                }
                if (this._listObjects != null)
                {
                    foreach (DataObject obj in _listObjects)
                    {
                        obj.ClearXMLData();
                    }
                    _listObjects.Clear();
                    _listObjects = null;
                }
                this._textNode = null;
            }
            catch(Exception e)
            {
                Tracer.Debug(e);
            }
        }

        /// <summary>
        /// Collects text objects from the named and list children, recurses only into
        /// ObreZoAffiliationList children, and runs evaluateBadWords on each text object. Every
        /// text whose badWordsDict is non-empty goes into the set, and the return value says
        /// whether any text did. The set is always created, and is empty when nothing matched.
        /// </summary>
        public bool isUsingBadWords(out HashSet<ObreZoTextObject> badTextAttributes)
        {
            // The containers are filled first, because a previous ClearXMLData may have left them
            // null.
            this.updateDataToXml();
            badTextAttributes = new HashSet<ObreZoTextObject>();
            bool usesBadWords = false;
            List<ObreZoTextObject> textObjects = new List<ObreZoTextObject>();
            foreach (var obj in this._dictObjects)
            {
                // Matching is on exact type, so subclasses of ObreZoTextObject are not scanned
                // here.
                if (obj.Value.GetType() == typeof(ObreZoTextObject))
                {
                    textObjects.Add(obj.Value as ObreZoTextObject);
                }
                else
                {
                    // Message children, and any child that is not an affiliation list, are not
                    // searched.
                    if (obj.Value.GetType() == typeof(ObreZoMessage))
                        continue;

                    if (obj.Value.GetType() != typeof(ObreZoAffiliationList))
                        continue;
                    HashSet<ObreZoTextObject> childBadTexts;
                    if (obj.Value.isUsingBadWords(out childBadTexts))
                    {
                        foreach (var text in childBadTexts)
                        {
                            usesBadWords = true;
                            badTextAttributes.Add(text);
                        }

                    }
                }
            }
            foreach(DataObject item in this._listObjects)
            {
                if (item.GetType() == typeof(ObreZoTextObject))
                    textObjects.Add(item as ObreZoTextObject);
            }
            // A text object met twice is stored once, because the result is a set.
            foreach (var item in textObjects)
            {
                item.evaluateBadWords();
                if (item.badWordsDict.Count > 0)
                {
                    badTextAttributes.Add(item);
                    usesBadWords = true;
                }
            }
            // The containers are cleared only on the normal path, since this method has no catch.
            ClearXMLData();
            return usesBadWords;
        }

        /// <summary>
        /// Adds each URL found in this object's texts to extractedUrls once, whichever text it came
        /// from.
        /// </summary>
        public void extractUrls(ref HashSet<string> extractedUrls)
        {
            List<KeyValuePair<string, ObreZoTextObject>> list = new List<KeyValuePair<string,ObreZoTextObject>>();
            extractUrlsFromTextObjects(ref list);
            foreach (KeyValuePair<string, ObreZoTextObject> item in list)
            {
                if (!extractedUrls.Contains(item.Key))
                    extractedUrls.Add(item.Key);
            }
            return;
        }

        /// <summary>
        /// Appends one (url, text object) pair per URL found, so a URL that appears in two texts
        /// gives two pairs. Walks the same children as isUsingBadWords and clears the containers at
        /// the end.
        /// </summary>
        internal void extractUrlsFromTextObjects(ref List<KeyValuePair<string, ObreZoTextObject>> urlList)
        {
            this.updateDataToXml();
            List<ObreZoTextObject> textList = new List<ObreZoTextObject>();
            foreach (var item in this._dictObjects)
            {
                if (item.Value.GetType() == typeof(ObreZoTextObject))
                {
                    textList.Add(item.Value as ObreZoTextObject);
                }
                else
                {
                    if (item.Value.GetType() != typeof(ObreZoAffiliationList))
                        continue;

                    // Affiliation lists append straight into the same urlList and clear their own
                    // containers.
                    item.Value.extractUrlsFromTextObjects(ref urlList);
                }
            }
            foreach (var item in this._listObjects)
            {
                if (item.GetType() == typeof(ObreZoTextObject))
                    textList.Add(item as ObreZoTextObject);
            }
            foreach (var txt in textList)
            {
                // A new list for each text keeps every pair tied to the text it came from.
                List<string> urls = new List<string>();
                FacebookUtils.extractUrls(txt.text, false, ref urls);
                if (urls.Count > 0)
                {
                    foreach (var url in urls)
                    {
                        KeyValuePair<string, ObreZoTextObject> pair = new KeyValuePair<string, ObreZoTextObject>(url, txt);
                        urlList.Add(pair);
                    }
                }
            }
            ClearXMLData();
        }

        /// <summary>
        /// Returns empty for a missing field. Since setData never stores empty values, an absent
        /// field and an empty one read the same.
        /// </summary>
        protected internal string getData(string field)
        {
            DataAttribute attrib;
            if (this._dictAttributes.TryGetValue(field, out attrib))
                return attrib.getValue();
            return string.Empty;
        }

        /// <summary>
        /// Each ref overload looks the child up by the tag of the object passed in and, if found,
        /// swaps the caller's variable for the loaded child; otherwise the passed object stays. If
        /// a child of another type sits under that tag, the cast throws.
        /// </summary>
        protected internal void getData(ref ObreZoSessionData dataObj)
        {
            DataObject obj;
            if (this._dictObjects.TryGetValue(dataObj._tagName, out obj))
                dataObj = (ObreZoSessionData)obj;
        }

        protected internal void getData(ref ObreZoAffiliationList dataObj)
        {
            DataObject obj;
            if (this._dictObjects.TryGetValue(dataObj._tagName, out obj))
                dataObj = (ObreZoAffiliationList)obj;
        }

        protected internal void getData(ref ObreZoViolationCounter dataObj)
        {
            DataObject obj;
            if (this._dictObjects.TryGetValue(dataObj._tagName, out obj))
                dataObj = (ObreZoViolationCounter)obj;
        }

        protected internal void getData(ref ObreZoUserActivity dataObj)
        {
            DataObject obj;
            if (this._dictObjects.TryGetValue(dataObj._tagName, out obj))
                dataObj = (ObreZoUserActivity)obj;
        }

        protected internal void getData(ref ObreZoUserAge dataObj)
        {
            DataObject obj;
            if (this._dictObjects.TryGetValue(dataObj._tagName, out obj))
                dataObj = (ObreZoUserAge)obj;
        }

        protected internal void getData(ref ObreZoUserLocation dataObj)
        {
            DataObject obj;
            if (this._dictObjects.TryGetValue(dataObj._tagName, out obj))
                dataObj = (ObreZoUserLocation)obj;
        }

        protected internal void getData(ref ObreZoTextObject dataObj)
        {
            DataObject obj;
            if (this._dictObjects.TryGetValue(dataObj._tagName, out obj))
                dataObj = (ObreZoTextObject)obj;
        }

        protected internal void getData(ref ObreZoTextList dataObj)
        {
            DataObject obj;
            if (this._dictObjects.TryGetValue(dataObj._tagName, out obj))
                dataObj = (ObreZoTextList)obj;
        }

        protected internal void getData(ref ObreZoWarningStats dataObj)
        {
            DataObject obj;
            if (this._dictObjects.TryGetValue(dataObj._tagName, out obj))
                dataObj = (ObreZoWarningStats)obj;
        }

        /// <summary>
        /// Null or empty values are not stored, and any entry already under that field is left as
        /// it was. A non-empty value replaces an existing entry.
        /// </summary>
        protected internal void setData(string field, string value)
        {
            DataAttribute attrib = new DataAttribute(field, value);
            if (string.IsNullOrEmpty(value))
                return;

            if (this._dictAttributes.ContainsKey(field))
            {
                this._dictAttributes[field] = attrib;
                return;
            }
            this._dictAttributes.Add(field, attrib);
        }

        /// <summary>
        /// Children are keyed by their own tag name, so a second object with the same tag replaces
        /// the first.
        /// </summary>
        protected internal void setData(DataObject obj)
        {
            if (obj == null)
                return;

            string tagName = obj._tagName;
            if (this._dictObjects.ContainsKey(tagName))
            {
                this._dictObjects[tagName] = obj;
                return;
            }
            this._dictObjects.Add(tagName, obj);
        }

        /// <summary>
        /// Returns true with a null node when the object holds nothing but its type tag, so empty
        /// objects are left out of the parent. Children that come back null are skipped, and their
        /// return values are not checked. On an exception the node is null, the message is kept for
        /// getError, and the containers are not cleared.
        /// </summary>
        public virtual bool save(XmlDocument doc, out XmlNode xmlMainNode)
        {
            try
            {
                updateDataToXml();
                xmlMainNode = doc.CreateElement(_tagName);
                foreach (DataAttribute attrib in this._dictAttributes.Values)
                {
                    attrib.save(doc, ref xmlMainNode);
                }
                // A count of 1 with no children and no text means only init's 'type' attribute is
                // present. This path returns before ClearXMLData.
                if ((((this._dictAttributes.Count == 1) && (this._dictObjects.Count == 0)) && ((this._listObjects.Count == 0))) && ((this._textNode == null) || (this._textNode == string.Empty)))
                {
                    xmlMainNode = null;
                    return true;
                }

                foreach (DataObject obj in this._dictObjects.Values)
                {
                    XmlNode node;
                    obj.save(doc, out node);
                    if (node != null)
                        xmlMainNode.AppendChild(node);
                }

                foreach (DataObject obj in this._listObjects)
                {
                    XmlNode node;
                    obj.save(doc, out node);
                    if (node != null)
                        xmlMainNode.AppendChild(node);
                }
                if ((this._textNode != null) && (this._textNode.Length > 0))
                {
                    // The text is written trimmed, after all child elements.
                    xmlMainNode.AppendChild(doc.CreateTextNode(this._textNode.Trim()));
                }
                ClearXMLData();
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);

                xmlMainNode = null;
                _error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Rebuilds this object from an element: first the attributes, then the children created
        /// from their 'type' value, then updateDataFromXml so the subclass reads its fields.
        /// Returns false for a null node or on any exception, with the message stored in _error.
        /// </summary>
        public virtual bool load(XmlDocument doc, XmlNode xmlMainNode)
        {
            try
            {
                // init comes first, so containers left null by an earlier ClearXMLData exist again
                // and stale entries are dropped.
                init();

                if (xmlMainNode == null)
                    return false;

                _tagName = xmlMainNode.Name;

                foreach (XmlAttribute attrib in xmlMainNode.Attributes)
                {
                    DataAttribute dataAttrib = new DataAttribute(attrib.Name, attrib.Value);
                    // Reading the value again from the node turns a null value into empty.
                    dataAttrib.load(xmlMainNode);
                    this._dictAttributes[attrib.Name] = dataAttrib;
                }

                foreach (XmlNode node in xmlMainNode.ChildNodes)
                {

                    DataObject obj = null;
                    // node with no attributes
                    if (node.Attributes == null)
                    {
                        // then this node must be a single text node
                        if (node.Name == "#text")
                        {
                            if (node.InnerText != null)
                            {
                                this._textNode = node.InnerText.Trim();
                            }
                            // Text ends the load at once: updateDataFromXml runs, and no later
                            // sibling is read.
                            updateDataFromXml();
                            return true;
                        }
                    }
                    // A child element without a 'type' attribute throws here, and the whole load
                    // returns false.
                    switch (node.Attributes["type"].Value)
                    {
                        // Cases that end in continue load the child themselves and put it in
                        // _listObjects. Cases that end in break leave it to the shared code after
                        // the switch, which stores it in _dictObjects by element name.
                        case "AccountPolicy":
                            // the policy's account ID, which its constructor takes
                            string accountIdText = node.Attributes[j.bv(-2096851163)].Value;
                            // A non-numeric account id throws, which fails the whole load.
                            long accountId = Int64.Parse(accountIdText);
                            obj = new ObreZoAccountPolicy(accountId);
                            obj.load(doc, node);
                            _listObjects.Add(obj);
                            continue;
                        case "URLContext":
                            obj = new ObreZoURLContext();
                            obj.load(doc, node);
                            _listObjects.Add(obj);
                            continue;
                        case "FriendshipAction":
                            obj = new ObreZoFriendship();
                            obj.load(doc, node);
                            _listObjects.Add(obj);
                            continue;
                        case "Policy":
                            obj = new ObreZoPolicyAction();
                            // A policy that fails to load is dropped rather than failing the
                            // parent.
                            if (!obj.load(doc, node))
                            {
                                continue;
                            }
                            _listObjects.Add(obj);
                            continue;
                        // SessionData, FreqText, SimpleText, Comment, ReceivedMessage and
                        // WarningStats children are built with their element name as their tag.
                        case "SessionData":
                            obj = new ObreZoSessionData(node.Name);
                            break;
                        case "Activity":
                            obj = new ObreZoUserActivity();
                            break;
                        case "FreqText":
                            obj = new ObreZoFreqText(node.Name);
                            obj.load(doc, node);
                            _listObjects.Add(obj);
                            continue;
                        case "SimpleText":
                            obj = new ObreZoSimpleText(node.Name);
                            obj.load(doc, node);
                            _listObjects.Add(obj);
                            continue;
                        case "OwnerStats":
                            obj = new BlockedThread();
                            break;
                        case "Comment":
                            obj = new ObreZoTextList(node.Name);
                            break;
                        case "AffiliationList":
                            obj = new ObreZoAffiliationList();
                            break;
                        case "Affiliation":
                            obj = new ObreZoUserAffiliation();
                            obj.load(doc, node);
                            _listObjects.Add(obj);
                            continue;
                        case "ReceivedMessage":
                            obj = new ObreZoReceivedMessage(node.Name);
                            break;
                        case "Image":
                            obj = new ObreZoImage();
                            obj.load(doc, node);
                            _listObjects.Add(obj);
                            continue;
                        case "WarningStats":
                            obj = new ObreZoWarningStats(node.Name);
                            break;
                        case "PersonalNote":
                            // Under any other element name obj stays null, and the load call after
                            // the switch throws, failing the parent.
                            if (node.Name == obreZoLocationCurrent)
                                obj = new ObreZoUserLocation(node.Name);
                            else
                            {
                                if (node.Name == obreZoLocationHometown)
                                    obj = new ObreZoUserLocation(node.Name);
                            }
                            break;
                        case "ViolationCounter":
                            obj = new ObreZoViolationCounter();
                            break;
                        case "Age":
                            obj = new ObreZoUserAge();
                            break;
                        case "FriendshipInfo":
                            obj = new ObreZoFamiliarity();
                            obj.load(doc, node);
                            _listObjects.Add(obj);
                            continue;
                        case "Chat":
                            // Text children go to one of several places. Under a parent element
                            // named 'UserName' they become named children with the true flag.
                            // 'NumGroupIS' becomes a list child with the true flag. The two fixed
                            // names tested below, and every child of an ObreZoTextList, become
                            // list children with the false flag. The rest become named children.
                            if (xmlMainNode.Name == "UserName")
                            {
                                obj = new ObreZoTextObject(node.Name, node.InnerText, true);
                                break;
                            }
                            if (node.Name == "NumGroupIS")
                            {
                                obj = new ObreZoTextObject(node.Name, node.InnerText, true);
                                obj.load(doc, node);
                                _listObjects.Add(obj);
                                continue;
                            }
                            obj = new ObreZoTextObject(node.Name, node.InnerText, false);
                            if ((node.Name == "UID") || (node.Name == "isOffFacebook") || (this is ObreZoTextList))
                            {
                                obj.load(doc, node);
                                _listObjects.Add(obj);
                                continue;
                            }
                            break;
                        case "Category":
                            obj = new ObreZoCategory();
                            obj.load(doc, node);
                            _listObjects.Add(obj);
                            continue;
                        case "ID":
                            obj = new ObreZoID();
                            obj.load(doc, node);
                            _listObjects.Add(obj);
                            continue;
                        case "URLID":
                            obj = new ObreZoUrlID();
                            obj.load(doc, node);
                            _listObjects.Add(obj);
                            continue;
                        case "Change":
                            obj = new DataChange();
                            obj.load(doc, node);
                            _listObjects.Add(obj);
                            continue;
                        default:
                            // An unknown type ends the whole load with false.
                            throw new Exception("Unknown object type: " + node.Attributes["type"].Value);
                    }

                    // The child's own load result is not checked.
                    obj.load(doc, node);
                    try
                    {
                        // A second child with the same element name makes Add throw. The exception
                        // is passed to Tracer.Debug and the first child is kept.
                        _dictObjects.Add(node.Name, obj);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Debug(ex);
                    }
                }
                // Subclasses read their fields here; the subclasses shown then call ClearXMLData.
                updateDataFromXml();
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
                _error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Appends every difference from this object to newer: text first, then attributes, then
        /// named children recursively. Both objects must still hold their containers (loaded, or
        /// filled and not yet cleared), because they are read without checks. List children are not
        /// compared. A null newer gives a single DELETED entry whose field is the object name.
        /// </summary>
        public void compare(string objectName, DataObject newer, ref List<DataChange> changes)
        {
            DataChange change;

            if (newer == null)
            {
                change = new DataChange();
                change.objectName = objectName;
                change.oldValue.text = string.Empty;
                change.newValue.text = string.Empty;

                change.field = objectName;
                change.action = DataChange.eChangeAction.DELETED;
                changes.Add(change);
                return;
            }

            // Null text on either side is set to empty before comparing, and this also writes to
            // newer.
            if (_textNode == null)
                _textNode = string.Empty;
            if (newer._textNode == null)
                newer._textNode = string.Empty;

            // Text is compared after trimming, so '  hi ' and 'hi' match. An empty old text gives
            // ADDED, an empty new text gives DELETED, and anything else gives MODIFIED.
            if (_textNode.Trim().CompareTo(newer._textNode.Trim()) != 0)
            {
                change = new DataChange();
                change.objectName = objectName;
                change.oldValue.text = _textNode;
                change.newValue.text = newer._textNode;

                change.field = objectName;
                change.action = DataChange.eChangeAction.MODIFIED;
                if (_textNode == string.Empty)
                    change.action = DataChange.eChangeAction.ADDED;
                else if (newer._textNode == string.Empty)
                    change.action = DataChange.eChangeAction.DELETED;


                changes.Add(change);
            }

            // The comparison walks the larger attribute set, then the keys found only in the
            // smaller one. A missing side is compared as an empty value, which gives ADDED or
            // DELETED.
            bool newerIsBiggerForAttribute = true;

            // Worked example: old {type, a='1'} and new {type, a='2', b='x'}. New is the larger
            // set. type matches and gives null, a gives MODIFIED from '1' to '2', and b is missing
            // from old so it gives ADDED. When both counts are equal, newer is treated as the
            // larger set.
            Dictionary<string, DataAttribute> smallerAttribSet = _dictAttributes, largerAttribSet = newer._dictAttributes;

            if (_dictAttributes.Count > newer._dictAttributes.Count)
            {
                smallerAttribSet = newer._dictAttributes;
                largerAttribSet = _dictAttributes;
                newerIsBiggerForAttribute = false;
            }


            foreach (KeyValuePair<string, DataAttribute> item in largerAttribSet)
            {
                if (smallerAttribSet.ContainsKey(item.Key))
                {
                    // Either way the older attribute's compare is called with the newer one as its
                    // argument, so old and new values land in the right slots.
                    if (newerIsBiggerForAttribute == true)
                        change = smallerAttribSet[item.Key].compare(item.Value);
                    else
                        change = item.Value.compare(smallerAttribSet[item.Key]);
                }
                else
                {
                    // attribute wasn't in smaller list
                    if (newerIsBiggerForAttribute == true)
                    {
                        DataAttribute absent = new DataAttribute(item.Key, string.Empty); // older doesn't have this attribute
                        change = absent.compare(item.Value);
                        // the new attribute was in the list new, hence src was NULL, for this change
                    }
                    else
                    {
                        DataAttribute absent = new DataAttribute(item.Key, string.Empty); // newer doesn't have this attribute
                        change = item.Value.compare(absent);

                        // the new attribute was in the list old, hence tgt was NULL, for this change
                    }
                }
                // Attribute-level changes carry the attribute name as field and an empty
                // objectName, not the name passed in here.
                if (change != null)
                    changes.Add(change);

            }

            // attributes found only in the smaller set
            foreach (KeyValuePair<string, DataAttribute> item in smallerAttribSet)
            {
                if (largerAttribSet.ContainsKey(item.Key))
                    continue;
                DataAttribute absent = new DataAttribute(item.Key, string.Empty);
                // Keys found only in the smaller set use the same older-then-newer ordering.
                change = newerIsBiggerForAttribute ? item.Value.compare(absent) : absent.compare(item.Value);
                if (change != null)
                    changes.Add(change);
            }
            
            // Both child sets are walked: children of both sides are compared once, from this
            // side. A child missing on one side becomes one bare ADDED or DELETED entry with
            // empty values.
            foreach (KeyValuePair<string, DataObject> item in _dictObjects)
            {
                if (newer._dictObjects.ContainsKey(item.Key))
                {
                    // Children present on both sides are compared recursively, with their element
                    // name as objectName.
                    item.Value.compare(item.Key, newer._dictObjects[item.Key], ref changes);
                }
                else
                {
                    // These entries set field to the child's element name and leave objectName
                    // null.
                    change = new DataChange();

                    change.action = DataChange.eChangeAction.DELETED;
                    change.field = item.Key;
                    change.newValue.text = string.Empty;
                    change.oldValue.text = string.Empty;
                    change.changeDate = System.DateTime.Now;
                    changes.Add(change);
                }
            }
            // Children that only newer has become ADDED entries. Children on both sides were
            // already compared in the first pass.
            foreach (KeyValuePair<string, DataObject> item in newer._dictObjects)
            {
                if (!_dictObjects.ContainsKey(item.Key))
                {
                    change = new DataChange();

                    change.action = DataChange.eChangeAction.ADDED;
                    change.field = item.Key;
                    change.newValue.text = string.Empty;
                    change.oldValue.text = string.Empty;
                    change.changeDate = System.DateTime.Now;
                    changes.Add(change);
                }
            }


        }
    }
}
