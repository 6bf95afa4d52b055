using System;


namespace SelvaZo
{
    /// <summary>
    /// For now this class encapsulates the common part of all three distinct scenarios:
    /// google fight, result of the previous analysis and finding conections between the 
    /// friends of the logged in user.
    /// The relation between these scenarios is :
    /// If the premise is that fql site can be unavailable for few days, periodic analysis
    /// conducted by windows timer will get only the results of google fight action.This class
    /// will be used for this scenario.
    /// The second scenario is that fql query might returns results that alter the values of 
    /// the results of the next type of 'googleFight'. In this case the analysis is conducted 
    /// only in case anything has changed (meaning, the new results of the mutual friends of 
    /// each one of the attacked users does not match those results of the last googlefight)
    /// The second scenario class is also ObreZoFamiliarity which holds a different set of values
    /// ,each one invokes a different method. (action of the class is the collection for mutual
    /// friends and 'GET_DETAILS' which gets the friends of friends. (In its initial phase - action
    /// gets the results of GetMutualFriends and GET_DETAILS is always invoked to follow the first call.)
    /// The third scenario results with the class being a set of ObreZoFamiliarity objects, in addition
    /// to finding all the links between friends of logged in user.  
    /// </summary>
    public class ObreZoFamiliarity : DataObject, ICloneable
    {
        
        //this enumerate the results of the phase of marking users in the graph by colors
        public enum eFamiliartity
        {
            FRIEND,
            FORMER_FRIEND,
            STRANGER,
            SELF 
        }

        /// <summary>
        /// The default value is FRIEND, because it is the first enum member.
        /// </summary>
        internal eFamiliartity eFamiliartityStatus;
        internal long loggedInUID;
        
        internal ObreZoUserActivity _activity;

        //contains from the begginning the id of the mutual friend and the nuumber of direct connections between them,
        // in every further ittiration , the value of this member will be the mutual friend of every new friend that was found.
        internal int countConnections;

        internal long mutuallyConnectedID;

        // the results of the recent check for this user friends friends, it is not
        // the goglefight (it gets only direct friends so far) but the website would be changed
        internal string strRecentCheckResults;
        
        //indicates a case in which a user is a friend of another one, but is currently listed
        // in the stranger list.
        internal bool isInvited;

        // this field used to indicate that the ObreZoFamiliarity doesnt contain recent results
        // of the friends of friends heads check and should be ignored 
        internal bool hasRecentAnalysisValues;

        // Profile update time of the last scan, set to 0 to force a new fetch.
        internal long updateTime;
        internal bool isFriendlyAdult;
        internal bool haveEstimatedAge;
        // -1: never counted, -2: stale, otherwise the number of mutual friends.
        internal int cachedNumOfMutualFriends = -1;
          
        public ObreZoFamiliarity()
            : base("familiarity")
        {
            this._activity = new ObreZoUserActivity();
            //initializing -1 indicates a fault. any correct class should have this parameter above 1
            this.countConnections = -1;
            this.mutuallyConnectedID = 0;
            this.strRecentCheckResults = string.Empty;
            this.isInvited = false;
            this.hasRecentAnalysisValues = false;
        }

        public object Clone() 
        {
            ObreZoFamiliarity cloned = new ObreZoFamiliarity();

            cloned.eFamiliartityStatus = this.eFamiliartityStatus;
            cloned.loggedInUID = this.loggedInUID;
            // The activity is cloned rather than shared, so changes to the clone's activity do not
            // affect the original.
            cloned._activity = (ObreZoUserActivity)this._activity.Clone();
            cloned.countConnections = this.countConnections;
            cloned.mutuallyConnectedID = this.mutuallyConnectedID;
            cloned.strRecentCheckResults = this.strRecentCheckResults;
            cloned.isInvited = this.isInvited;
            cloned.hasRecentAnalysisValues = this.hasRecentAnalysisValues;
            cloned.updateTime = this.updateTime;
            cloned.isFriendlyAdult = this.isFriendlyAdult;
            cloned.haveEstimatedAge = this.haveEstimatedAge;
            cloned.cachedNumOfMutualFriends = this.cachedNumOfMutualFriends;
            
            return cloned;
        }

        protected internal override void updateDataToXml()
        {
            this.init();
            this.setData("eFamilStatus", eFamiliartityStatus.ToString());
            this.setData("loggedIn_uid", this.loggedInUID.ToString());

            this.setData("countConns", this.countConnections.ToString());
            this.setData("mutlyConn", this.mutuallyConnectedID.ToString());
            this.setData("strRecentCheckResults", this.strRecentCheckResults.ToString());
            this.setData("isInvited",this.isInvited.ToString());
            this.setData("hasRecentAnalysis", this.hasRecentAnalysisValues.ToString());
            this.setData("updateTime", this.updateTime.ToString());
            this.setData("isFriendlyAdult", this.isFriendlyAdult.ToString());
            this.setData("haveEstimatedAge", this.haveEstimatedAge.ToString());
            this.setData("numOfMutualFriends", this.cachedNumOfMutualFriends.ToString());

            // The nested activity is serialized first and then attached as a child element.
            this._activity.updateDataToXml();
            this.setData(this._activity);
        }

        protected internal override void updateDataFromXml()
        {
            string familiarityAsString = this.getData("eFamilStatus");
            // Enum.Parse throws if eFamilStatus is missing or is not an enum name.
            this.eFamiliartityStatus = (eFamiliartity)Enum.Parse(typeof(eFamiliartity), familiarityAsString);
            
            string loggedInAsString = getData("loggedIn_uid");
            long.TryParse(loggedInAsString, out this.loggedInUID);
            
            getData(ref this._activity);

            string countConnectionsAsString = this.getData("countConns");
            // If countConns is absent, the value stays at -1 from the constructor.
            if (!string.IsNullOrEmpty(countConnectionsAsString))
                int.TryParse(countConnectionsAsString, out this.countConnections);

            string mutuallyConnectedIDAsString = this.getData("mutlyConn");
            if (!string.IsNullOrEmpty(mutuallyConnectedIDAsString))
            {
                long.TryParse(mutuallyConnectedIDAsString, out this.mutuallyConnectedID);
            }
            this.strRecentCheckResults = getData("strRecentCheckResults");

            string isInvitedAsString = getData("isInvited");
            if (!string.IsNullOrEmpty(isInvitedAsString))
            {
                bool.TryParse(isInvitedAsString, out this.isInvited);
            }

            string hasRecentAnalysisAsString = getData("hasRecentAnalysis");
            if (!string.IsNullOrEmpty(hasRecentAnalysisAsString))
            {
                bool.TryParse(hasRecentAnalysisAsString, out this.hasRecentAnalysisValues);
            }
            long.TryParse(getData("updateTime"), out this.updateTime);
            bool.TryParse(getData("isFriendlyAdult"), out this.isFriendlyAdult);
            bool.TryParse(getData("haveEstimatedAge"), out this.haveEstimatedAge);
            if (!int.TryParse(getData("numOfMutualFriends"), out this.cachedNumOfMutualFriends))
                this.cachedNumOfMutualFriends = -1;

            ClearXMLData();
        }

    }
}
