using System;

namespace SyneMex.ServerComs.Models
{
    /**
        This is built to work with the server in mind.  A model is a data storage object with the ability to tell you
        when it was updated and when it was last accessed, similar to a refreshing cache.
    **/
    public interface IModel
    {
        void AddListener(Action listener);
        void RemoveListener(Action listener);
        void TriggerUpdateEvent();

        // used in the rare case when you need to reset as model, use wisely
        void ResetToDefaults();
        IModel Reset();
    }
}
