/*
 * Exposes a single shared SystemInfoService through a lazily built, lock-guarded singleton.
 * Release drops the instance, and the next Instance read builds a fresh one. The Android info
 * object stays null until Initialize runs. Info and DebugLogAllValues therefore depend on
 * Initialize being called first.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace SyneMex.Tools.SystemInfoPlus
{
    public class SystemInfoService
    {
        private static volatile SystemInfoService _instance;
        private static object _padLock = new object();
        /// <summary>
        /// This counter is raised only around the reflective construction, and the constructor
        /// rejects any call made while it is not above zero.
        /// </summary>
        private static int _isValidInstatiation = 0;

        private AndroidSystemInfo _android = null;

        protected SystemInfoService()
        {
            // Direct construction, including by subclasses, throws unless CreateSingleton has
            // raised the counter.
            if (_isValidInstatiation <= 0) {
                throw new Exception(string.Format("Unabled to instantiate type of '{0}' as it is a Singleton. Please use '{0}.Instance' instead.", typeof(SystemInfoService).Name));
            }
        }

        public static SystemInfoService Instance {
            get {
                // Both the null check and the creation run under the lock, so concurrent first
                // reads build only one instance.
                lock (_padLock) {
                    if (_instance == null) {
                        CreateSingleton();
                    }
                    return _instance;
                }
            }
        }

        private static void CreateSingleton()
        {
            var instanceType = typeof(SystemInfoService);
            // The lookup includes non-public members, so the protected parameterless constructor
            // is found.
            var defaultConstructor = instanceType.GetConstructor(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (defaultConstructor != null) {
                // The counter is raised just around CreateInstance so that the constructor's guard
                // passes for this one call.
                _isValidInstatiation++;
                _instance = (SystemInfoService)Activator.CreateInstance(instanceType, true);
                _isValidInstatiation--;
            } else {
                _instance = (SystemInfoService)FormatterServices.GetSafeUninitializedObject(instanceType);
            }
        }

        public static void Release()
        {
            lock (_padLock) {
                _instance = null;
            }
        }

        public AndroidSystemInfo Info {
            get { return _android; }
        }

        public void Initialize()
        {
            // Repeat calls leave the existing Android info object and do not re-initialize it.
            if (_android == null) {
                _android = new AndroidSystemInfo();
                _android.Initialize();
            }
        }

        public void DebugLogAllValues()
        {
            // Info is null until Initialize runs, so calling this earlier dereferences null.
            Info.DebugLogAllValues();
        }
    }
}
