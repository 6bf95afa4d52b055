namespace SelvaZo
{
    /// <summary>
    /// Saves the policy file on the task queue (PolicyManager.SaveAsynch).
    /// </summary>
    public class ObreZoPolicySave : IObreZoTask
    {
        public bool Run()
        {
            return FacebookThread.policyManager.save();
        }
    }
}
