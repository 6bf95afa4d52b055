using System;

namespace SelvaZo
{
    /// <summary>
    /// One row of an account's policy: what to do with an alert type (subtype NONE) or subtype,
    /// its severity, where to forward it, and whether its first scan is still running.
    /// </summary>
    public class ObreZoPolicyAction : DataObject, ICloneable
    {
        public ObreZoAlertType alertType;
        public ObreZoAlertSubType alertSubType;
        public ObreZoAlertSeverity severity;
        public ObreZoAccountPolicy.ePolicyAction policyAction;
        public bool forwardEmail;
        public bool forwardEmailToChild;
        public bool isScanning;

        public ObreZoPolicyAction()
            : base("policy_action")
        {
            alertSubType = ObreZoAlertSubType.NONE;
        }

        public ObreZoPolicyAction(ObreZoAlertType type, ObreZoAlertSubType subType, ObreZoAlertSeverity inSeverity,
                                  ObreZoAccountPolicy.ePolicyAction action, bool inForwardEmail, bool inForwardEmailToChild)
            : this()
        {
            alertType = type;
            alertSubType = subType;
            severity = inSeverity;
            policyAction = action;
            forwardEmail = inForwardEmail;
            forwardEmailToChild = inForwardEmailToChild;
        }

        public object Clone()
        {
            ObreZoPolicyAction action = new ObreZoPolicyAction(alertType, alertSubType, severity, policyAction, forwardEmail, forwardEmailToChild);
            action.isScanning = isScanning;
            return action;
        }

        protected internal override void updateDataToXml()
        {
            init();

            setData("alertType", alertType.ToString());
            setData("alertSubType", alertSubType.ToString());
            setData("severity", severity.ToString());
            setData("policyAction", policyAction.ToString());
            setData("forwardEmail", forwardEmail.ToString());
            setData("forwardEmailToChild", forwardEmailToChild.ToString());
            setData("isScanning", isScanning.ToString());
        }

        protected internal override void updateDataFromXml()
        {
            alertType = (ObreZoAlertType)Enum.Parse(typeof(ObreZoAlertType), getData("alertType"));
            alertSubType = (ObreZoAlertSubType)Enum.Parse(typeof(ObreZoAlertSubType), getData("alertSubType"));
            severity = (ObreZoAlertSeverity)Enum.Parse(typeof(ObreZoAlertSeverity), getData("severity"));
            policyAction = (ObreZoAccountPolicy.ePolicyAction)Enum.Parse(typeof(ObreZoAccountPolicy.ePolicyAction), getData("policyAction"));
            bool.TryParse(getData("forwardEmail"), out forwardEmail);
            bool.TryParse(getData("forwardEmailToChild"), out forwardEmailToChild);
            bool.TryParse(getData("isScanning"), out isScanning);

            ClearXMLData();
        }
    }
}
