/*
 * Holds a block flag, a numeric id, three text fields (reason, name, type) and a picture file
 * path, and converts them to one ';'-separated string and back. serialize writes each text field
 * after its length and puts picFile last with no length. deserialize walks the same layout one
 * separator at a time and checks each text against its length. Malformed input makes it throw a
 * plain Exception that includes the message.
 */
using System;

namespace SelvaZo
{
    public class BrowseAction
    {
        public string reason;
        public bool shouldBlock;
        public long id;
        public string name;
        public string type;

        public string picFile;

        /// <summary>
        /// All text fields start empty rather than null, so serialize can read their Length without
        /// a null check.
        /// </summary>
        public BrowseAction()
        {
            reason = string.Empty;
            shouldBlock = false;
            id = 0;
            name = string.Empty;
            type = string.Empty;
            picFile = string.Empty;
        }

        /// <summary>
        /// Layout is flag;id;len;reason;len;name;len;type;picFile. Example: true, 42, reason
        /// "spam", name "Bo", type "x" and picFile "a.png" give "True;42;4;spam;2;Bo;1;x;a.png".
        /// bool.ToString writes "True" or "False", which bool.Parse reads back.
        /// </summary>
        public string serialize()
        {
            string strMessage = shouldBlock.ToString() + ";";
            strMessage = strMessage + id.ToString() + ";";
            strMessage = strMessage + reason.Length.ToString() + ";";
            strMessage = strMessage + reason + ";";
            strMessage = strMessage + name.Length.ToString() + ";";
            strMessage = strMessage + name + ";";
            strMessage = strMessage + type.Length.ToString() + ";";
            strMessage = strMessage + type + ";";
            strMessage = strMessage + picFile;
            return strMessage;
        }

        public void deserialize(string msg)
        {
            if (msg == string.Empty)
                throw new Exception("Invalid message: " + msg);

            // Even with an empty picFile a well-formed message has eight separators, so it splits
            // into at least nine tokens. The tokens are only counted; the parse below works by
            // index.
            string[] tokens = msg.Split(new string[] { ";" }, StringSplitOptions.None);

            if (tokens.Length < 9)
                throw new Exception("Invalid message: " + msg);

            int index = msg.IndexOf(';');
            // IndexOf gives -1 when no separator exists and 0 when the flag is empty, and both are
            // rejected.
            if (index <= 0)
                throw new Exception("Invalid message: " + msg);
            shouldBlock = bool.Parse(msg.Substring(0, index));

            int index2 = msg.IndexOf(';', index + 1);
            // From here on each search starts after the previous separator, so only -1 (not found)
            // can fail the <= 0 test.
            if (index2 <= 0)
                throw new Exception("Invalid message: " + msg);
            id = long.Parse(msg.Substring(index + 1, (index2 - index) - 1));

            int index3 = msg.IndexOf(';', index2 + 1);
            if (index3 <= 0)
                throw new Exception("Invalid message: " + msg);
            // int.Parse throws FormatException on a non-numeric length, and that exception leaves
            // this method unchanged.
            int len = int.Parse(msg.Substring(index2 + 1, (index3 - index2) - 1));

            int index4 = msg.IndexOf(';', index3 + 1);
            if (index4 <= 0)
                throw new Exception("Invalid message: " + msg);
            string tReason = msg.Substring(index3 + 1, (index4 - index3) - 1);

            // Each text is cut at the next ';', so a text that contains ';' comes out shorter than
            // its length prefix and is rejected. Only picFile may hold ';', because it takes the
            // rest of the message.
            if (tReason.Length != len)
                throw new Exception("Invalid message: " + msg);

            // Fields are assigned as each one passes its checks, so a later throw leaves
            // shouldBlock, id and the earlier texts already overwritten.
            reason = tReason;

            int index5 = msg.IndexOf(';', index4 + 1);
            if (index5 <= 0)
                throw new Exception("Invalid message: " + msg);
            len = int.Parse(msg.Substring(index4 + 1, (index5 - index4) - 1));

            int index6 = msg.IndexOf(';', index5 + 1);
            if (index6 <= 0)
                throw new Exception("Invalid message: " + msg);
            string tName = msg.Substring(index5 + 1, (index6 - index5) - 1);

            if (tName.Length != len)
                throw new Exception("Invalid message: " + msg);

            name = tName;
            
            int index7 = msg.IndexOf(';', index6 + 1);
            if (index7 <= 0)
                throw new Exception("Invalid message: " + msg);
            len = int.Parse(msg.Substring(index6 + 1, (index7 - index6) - 1));

            int index8 = msg.IndexOf(';', index7 + 1);
            if (index8 <= 0)
                throw new Exception("Invalid message: " + msg);
            string tType = msg.Substring(index7 + 1, (index8 - index7) - 1);

            if (tType.Length != len)
                throw new Exception("Invalid message: " + msg);

            type = tType;

            // An empty tail gives an empty picFile.
            if (msg.Length > (index8+1))
            {
                picFile = msg.Substring(index8 + 1);
            }
            else
            {
                picFile = string.Empty;
            }
        }
    }
}
