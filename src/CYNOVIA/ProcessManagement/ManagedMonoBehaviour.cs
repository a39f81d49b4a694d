using SyneMex.ProcessManagement;
using UnityEngine;
using CYNOVIA.ResourceManagement;

namespace CYNOVIA.ProcessManagement
{
	public class ManagedMonoBehaviour : MonoBehaviour, IProcess
	{
		[SerializeField]
		private bool _enableUpdate;

		[SerializeField]
		private ResourceData _resourceData;

		private ProcessHandler _processHandler;
		private bool _isStarted;
		private bool _isResourcesLoaded;

		/// <summary>
		/// The manager for loading assets
		/// </summary>
		protected ResourceManager _resourceManager;

		/// <summary>
		/// Defines the process managed update method.
		/// Do not use the Unity's Update method.
		/// Use this method instead and call EnableUpdate() to use it.
		/// </summary>
		public virtual void ManagedUpdate()
		{
			
		}

		/// <summary>
		/// Can be use instead of Awake
		/// </summary>
		protected virtual void ManagedAwake()
		{
		}

		/// <summary>
		/// Can be use instead of Start
		/// </summary>
		protected virtual void ManagedStart()
		{
		}

		/// <summary>
		/// Can be used instead of OnEnable
		/// </summary>
		protected virtual void OnManagedEnable()
		{
		}
		
		/// <summary>
		/// Called when resources are loaded by the ResourceManager
		/// </summary>
		protected virtual void OnResourcesLoaded()
		{
		}

		/// <summary>
		/// Can be used instead of OnDisable
		/// </summary>
		protected virtual void OnManagedDisable()
		{
		}

		/// <summary>
		/// Can be used instead of OnDestroy
		/// </summary>
		protected virtual void OnManagedDestroy()
		{
		}

		protected void EnableUpdate()
		{
			ProcessManager.AddProcess(this);
		}

		protected void DisableUpdate()
		{
			ProcessManager.RemoveProcess(this);
		}

		protected void AddDelayCall(string id, float delayTime, System.Action callback)
		{
			_processHandler.AddDelayCall(id, delayTime, callback);
		}

		protected void AddDelayCall(string id, float delayTime, System.Action<object[]> callback, params object[] paramList)
		{
			_processHandler.AddDelayCall(id, delayTime, callback, paramList);
		}

		protected void AddTimedCall(string id, float intervalTime, System.Action callback)
		{
			_processHandler.AddTimedCall(id, intervalTime, callback);
		}

		protected void RemoveProcess(string id)
		{
			_processHandler.RemoveProcess(id);
		}

		private void Awake()
		{
			_resourceManager = new ResourceManager(_resourceData, ResourcesLoaded);
			_processHandler = new ProcessHandler();
			ManagedAwake();
		}

		private void Start()
		{
			ManagedStart();
			_isStarted = true;

			if(_isResourcesLoaded)
			{ 
				OnResourcesLoaded();
			}
		}

		private void ResourcesLoaded()
		{
			_isResourcesLoaded = true;

			if(_isStarted)
			{ 
				OnResourcesLoaded();
			}
		}

		private void OnEnable()
		{
			if(_enableUpdate)
			{
				EnableUpdate();
			}

			OnManagedEnable();
		}

		private void OnDisable()
		{
			DisableUpdate();
			OnManagedDisable();
		}

		private void OnDestroy()
		{
			if(_resourceManager != null)
			{
				_resourceManager.Dispose();
			}
			
			if(_processHandler != null)
			{
				_processHandler.Dispose();
			}

			OnManagedDestroy();
		}
	}
}
