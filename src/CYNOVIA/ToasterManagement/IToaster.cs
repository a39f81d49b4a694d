/*
 * Contract for a toaster initialized with ToasterData, closable, with string-argument close
 * listeners.
 */
using System;

namespace CYNOVIA.ToasterManagement
{
    public interface IToaster
    {
        void Initialize(ToasterData data);

        void AddOnCloseListener(Action<string> listener);
        void RemoveOnCloseListener(Action<string> listener);

        void CloseToaster();
    }
}
