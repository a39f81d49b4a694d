/*
 * Keeps a process-wide registry of named listeners in four static dictionaries, one per delegate
 * shape: no arguments, object-array arguments, result-returning, and arguments plus result.
 * Listeners added under the same name and shape are combined into one multicast delegate, and the
 * key is removed when its last listener goes, so a present key always holds at least one listener.
 * Triggering a name fires every shape registered under it in a fixed order, passing the same
 * argument array to the shapes that take one. Reset empties all four registries.
 */
using System;
using System.Collections.Generic;

namespace SyneMex.Events
{
    public static class EventManager
    {
        /// <summary>
        /// Each value is a combined delegate for one event name; an event name may appear in
        /// several of these dictionaries at once.
        /// </summary>
        private static readonly Dictionary<string, Action> _eventDictionary = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Action<object[]>> _eventWithParamsDictionary = new Dictionary<string, Action<object[]>>();
        private static readonly Dictionary<string, Func<object[]>> _eventWithResultDictionary = new Dictionary<string, Func<object[]>>();
        private static readonly Dictionary<string, Func<object[], object[]>> _eventWithParamsResultDictionary = new Dictionary<string, Func<object[], object[]>>();


        /// <summary>
        /// Adding the same listener twice stores it twice, so it runs twice per trigger and needs
        /// two removals.
        /// </summary>
        public static void StartListening(string eventName, Action listener)
        {
            if (_eventDictionary.ContainsKey(eventName))
                _eventDictionary[eventName] += listener;
            else
                _eventDictionary.Add(eventName, listener);
        }

        public static void StartListening(string eventName, Action<object[]> listener)
        {
            if (_eventWithParamsDictionary.ContainsKey(eventName))
                _eventWithParamsDictionary[eventName] += listener;
            else
                _eventWithParamsDictionary.Add(eventName, listener);
        }

        /// <summary>
        /// Registers a Func&lt;object[]&gt;; the argument-taking result shape is registered through
        /// StartListeningResult, but both are removed through StopListeningWithResult overloads.
        /// </summary>
        public static void StartListeningWithResult(string eventName, Func<object[]> listener)
        {
            if (_eventWithResultDictionary.ContainsKey(eventName))
                _eventWithResultDictionary[eventName] += listener;
            else
                _eventWithResultDictionary.Add(eventName, listener);
        }
        
        public static void StartListeningResult(string eventName, Func<object[], object[]> listener)
        {
            if (_eventWithParamsResultDictionary.ContainsKey(eventName))
                _eventWithParamsResultDictionary[eventName] += listener;
            else
                _eventWithParamsResultDictionary.Add(eventName, listener);
        }
        
        public static void StopListening(string eventName, Action listener)
        {
            if (_eventDictionary.ContainsKey(eventName))
            {
                // Delegate removal drops the last matching occurrence and leaves the delegate
                // unchanged if the listener was never added.
                _eventDictionary[eventName] -= listener;
                // The combined delegate becomes null once its last listener is removed; deleting
                // the key then lets the trigger methods invoke any present entry without a null
                // check.
                if (_eventDictionary[eventName] == null)
                    _eventDictionary.Remove(eventName);
            }
        }

        public static void StopListening(string eventName, Action<object[]> listener)
        {
            if (_eventWithParamsDictionary.ContainsKey(eventName))
            {
                _eventWithParamsDictionary[eventName] -= listener;
                if (_eventWithParamsDictionary[eventName] == null)
                    _eventWithParamsDictionary.Remove(eventName);
            }
        }

        public static void StopListeningWithResult(string eventName, Func<object[]> listener)
        {
            if (_eventWithResultDictionary.ContainsKey(eventName))
            {
                _eventWithResultDictionary[eventName] -= listener;
                if (_eventWithResultDictionary[eventName] == null)
                    _eventWithResultDictionary.Remove(eventName);
            }
        }

        public static void StopListeningWithResult(string eventName, Func<object[], object[]> listener)
        {
            if (_eventWithParamsResultDictionary.ContainsKey(eventName))
            {
                _eventWithParamsResultDictionary[eventName] -= listener;
                if (_eventWithParamsResultDictionary[eventName] == null)
                    _eventWithParamsResultDictionary.Remove(eventName);
            }
        }

        public static void TriggerEvent(string eventName, params object[] paramList)
        {
            // Order is no-argument listeners, then argument listeners, then the two result shapes;
            // an exception from any listener stops every later one.
            if (_eventDictionary.ContainsKey(eventName))
                _eventDictionary[eventName]();

            if (_eventWithParamsDictionary.ContainsKey(eventName))
                _eventWithParamsDictionary[eventName](paramList);

            // Each result listener is called separately through its invocation list, and the
            // returned arrays are discarded.
            if (_eventWithResultDictionary.ContainsKey(eventName))
                foreach (Func<object[]> handler in _eventWithResultDictionary[eventName].GetInvocationList())
                    handler();

            if (_eventWithParamsResultDictionary.ContainsKey(eventName))
                foreach (Func<object[], object[]> handler in _eventWithParamsResultDictionary[eventName].GetInvocationList())
                    handler(paramList);
        }

        /// <summary>
        /// The list gets one entry per result-returning listener, no-argument shape first and then
        /// argument shape, each in registration order. With two Func&lt;object[]&gt; and one
        /// Func&lt;object[], object[]&gt; listeners, it holds three arrays; an unknown name gives
        /// an empty list.
        /// </summary>
        public static List<object[]> TriggerEventWithResult(string eventName, params object[] paramList)
        {
            List<object[]> result = new List<object[]>();

            if (_eventDictionary.ContainsKey(eventName))
                _eventDictionary[eventName]();

            if (_eventWithParamsDictionary.ContainsKey(eventName))
                _eventWithParamsDictionary[eventName](paramList);

            // Invoking the multicast Func directly would return only the last listener's array, so
            // the invocation list is walked to collect every result.
            if (_eventWithResultDictionary.ContainsKey(eventName))
                foreach (Func<object[]> handler in _eventWithResultDictionary[eventName].GetInvocationList())
                    result.Add(handler());

            if (_eventWithParamsResultDictionary.ContainsKey(eventName))
                foreach (Func<object[], object[]> handler in _eventWithParamsResultDictionary[eventName].GetInvocationList())
                    result.Add(handler(paramList));

            return result;
        }

        public static void Reset()
        {
            // Clears every shape, so listeners registered anywhere are lost and must be added
            // again.
            _eventDictionary.Clear();
            _eventWithParamsDictionary.Clear();
            _eventWithResultDictionary.Clear();
            _eventWithParamsResultDictionary.Clear();
        }
    }
}
