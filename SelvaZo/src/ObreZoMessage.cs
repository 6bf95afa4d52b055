namespace SelvaZo
{
    /// <summary>
    /// A message text. Messages are left out of the bad-word check of their parent.
    /// </summary>
    public class ObreZoMessage : ObreZoSimpleText
    {
        public ObreZoMessage(string tagName)
            : base(tagName)
        {
        }
    }

    public class ObreZoReceivedMessage : ObreZoMessage
    {
        public ObreZoReceivedMessage(string tagName)
            : base(tagName)
        {
        }
    }
}
