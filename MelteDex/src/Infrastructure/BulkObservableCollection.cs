using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace MelteDex.Infrastructure
{
    public class BulkObservableCollection<T> : ObservableCollection<T>
    {
        private bool haltEvent;
        private bool needsUpdate;

        /// <summary>
        /// Prevents NotifyCollectionChanged from firing. Will instead remember that an event is needed for later. Make sure to finish with ResumeCollectionChangedEvents
        /// </summary>
        public void HaltCollectionChangedEvents()
        {
            haltEvent = true;
        }

        /// <summary>
        /// Resumes CollectionChangedEvents. Will invoke one if needed.
        /// </summary>
        public void ResumeCollectionChangedEvents()
        {
            // Must be cleared before the Reset below, or that Reset would itself be swallowed and
            // only re-set needsUpdate.
            haltEvent = false;

            if(needsUpdate)
            {
                needsUpdate = false;
                // Resuming with no changes made while halted sends no event.
                InvokeCollectionChangedEvent();
            }
        }


        /// <summary>
        /// Overrides the default OnCollectionChanged implementation when the haltEvent bool is set to true. 
        /// If its set to false, the event will fire off as usual.
        /// </summary>
        /// <param name="e">NotifyCollectionChangedEventArgs</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // While halted, any number of changes collapse into this one flag and their event args
            // are dropped, so listeners only ever see a single Reset afterwards.
            if (haltEvent)
            {
                needsUpdate = true;
            }
            else
            {
                base.OnCollectionChanged(e);
            }
        }

        /// <summary>
        /// Invokes the event for a reset event
        /// </summary>
        public void InvokeCollectionChangedEvent()
        {
            // While halted this only marks an update as pending.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
