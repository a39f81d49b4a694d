using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Reflection;

namespace SyneMex.ServerComs.Models
{
	/// <summary>
	/// A Singleton base model.
	/// Has an additional function for instantiating derived models. For example assigning default values for declared properties and variables. 
	/// Similar to a constructor in a normal class, only within the context of this singleton
	/// Any type deriving from BaseModel<> must have it's constructor set as protected only
	/// </summary>
	[Serializable]
	public class BaseModel<T> : IModel, IDisposable, UnityEngine.ISerializationCallbackReceiver where T : BaseModel<T>
	{
		//### Singleton ### --------------------------------------------------------------

		/// <summary>
		/// The singleton instance
		/// </summary>
		private static volatile T _instance;

		/// <summary>
		/// Used for preventing instantiaion outside of the singleton
		/// </summary>
		private static int _isValidInstatiation = 0;

		/// <summary>
		/// The singleton object is locked to prevent any threading clashes when accessed simultaneously .
		/// </summary>
		private static object _padLock = new object();

		/// <summary>
		/// Gets the singleton instance.
		/// Cannot be used inside of the singleton. For creating member with default values for example. Use the default constructor instead
		/// </summary>
		/// <value>The instance.</value>
		public static T Instance
		{
			get
			{
				//lock while creating the instance that other threads cannot create another instance
				lock(_padLock)
				{
					if(_instance == null)
					{
						CreateSingleton();

						//call the PostConstruct method
						_instance.PostConstruct();
					}
				}
			
				return _instance;
			}
		}

		/// <summary>
		/// Creates the singleton
		/// </summary>
		private static void CreateSingleton()
		{
			Type type = typeof(T);
			if(type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) != null)
			{
				//call the constructor as the singleton.
				//the constructor may instantiate stuffs such as other singleton instances, so we check before entering the constructor
				_isValidInstatiation++; //valid instatiation
				_instance = (T)Activator.CreateInstance(type, nonPublic: true);
				_isValidInstatiation--; //end valid instatiation
			}
			else
			{
				//invoke your relfection object instantiation method!
				_instance = (T)FormatterServices.GetSafeUninitializedObject(type);
			}
		}

		/// <summary>
		/// Releases the singleton.
		/// </summary>
		public static void Release()
		{
			lock(_padLock)
			{
				if(_instance != null)
				{
					_instance.Dispose();
					_instance = null;
				}
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		protected BaseModel()
		{
			if(_isValidInstatiation <= 0)
			{
				throw new Exception(
					string.Format("Unabled to instantiate type of '{0}' as it is a Singleton. Please use '{0}.Instance' instead.",
					typeof(T).Name));
			}
		}

		/// <summary>
		/// Post construct method. Called once Instance has been created.
		/// </summary>
		public virtual void PostConstruct() { }

		/// <summary>
		/// Disposes of the singleton;
		/// </summary>
		public virtual void Dispose()
		{
			Delegate.RemoveAll(_onUpdatedEvent, _onUpdatedEvent);
		}
		//---------------------------------------------------------------------------------


		/// <summary>
		/// Called on serializing. Editor use only
		/// </summary>
		public void OnBeforeSerialize()
		{
		}

		/// <summary>
		/// Called on deserializing. Editor use only.
		/// </summary>
		public virtual void OnAfterDeserialize()
		{
		}

		/// <summary>
		/// Occurs when on updated.
		/// </summary>
		private Action _onUpdatedEvent;

		/// <summary>
		/// Adds a delegate that will be triggered when the model has new data
		/// </summary>
		/// <param name="listener">Listener.</param>
		public void AddListener(Action listener)
		{
			_onUpdatedEvent += listener;
		}

		/// <summary>
		/// Removes the delegate that will be triggered when the model has new data
		/// </summary>
		/// <param name="listener">Listener.</param>
		public void RemoveListener(Action listener)
		{
			_onUpdatedEvent -= listener;
		}

		/// <summary>
		/// Triggers the update event.
		/// </summary>
		public void TriggerUpdateEvent()
		{
			if(_onUpdatedEvent != null && _onUpdatedEvent.GetInvocationList().Length > 0)
			{
				_onUpdatedEvent();
			}
		}


		/// <summary>
		/// Resets to defaults.
		/// </summary>
		public virtual void ResetToDefaults() {}

		/// <summary>
		/// Reset this instance and create a new void of itself.
		/// </summary>
		public IModel Reset()
		{
			Release();

			return Instance;
		}
	}
}
