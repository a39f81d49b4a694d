using System;
using System.Collections.Generic;
using UnityEngine;

namespace SyneMex.LoadingManagement
{
	/// <summary>
	/// A customizable loading handler
	/// Will track any type of operation. Must have it's StartLoad called to begin.
	/// Stages will load in order.
	/// </summary>
	public class LoadingTracker
	{
		private uint _trackablesToLoad;
		private uint _trackblesLoaded;
		private int _currentStage;

		private bool _isStarted;

		private float _progress;

		private bool _isDone;

		private List<int> _stages = new List<int>();

		private Dictionary<int, List<ILoadingTrackable>> _trackables = new Dictionary<int, List<ILoadingTrackable>>();
		private List<ILoadingTrackable> _trackablesToRemove = new List<ILoadingTrackable>();

		private Dictionary<string, DeferredLoadingTrackable> _deferredTrackables = new Dictionary<string, DeferredLoadingTrackable>();

		private Dictionary<int, string> _stageText = new Dictionary<int, string>();

		/// <summary>
		/// Gets the progress.
		/// </summary>
		/// <value>The progress.</value>
		public float progress { get { return _progress; } }
		/// <summary>
		/// Gets a value indicating whether this instance is done.
		/// </summary>
		/// <value><c>true</c> if this instance is done; otherwise, <c>false</c>.</value>
		public bool isDone { get { return _isDone; } }

		/// <summary>
		/// Occurs when on progress.
		/// </summary>
		private event Action<float> _onProgressEvent;

		/// <summary>
		/// Occurs when on stage changed.
		/// </summary>
		private event Action<int> _onStageChangeEvent;

		/// <summary>
		/// Occurs when on current stage text changed.
		/// </summary>
		private event Action<string> _onStageTextChangeEvent;

		/// <summary>
		/// Occurs when on complete.
		/// </summary>
		private event Action _onCompleteEvent;

		/// <summary>
		/// Starts the loading. Begins the processing
		/// </summary>
		public void StartLoading()
		{
			if (_stages.Count > 0)
			{
				_stages.Sort();

				_currentStage = _stages[0];

				InvokeStageChange();
				InvokeStageText();

				foreach(ILoadingTrackable trackable in _trackables[_currentStage])
				{
					trackable.StartLoad();
				}

				_isStarted = true;
			}
			else
			{
				_progress = 1;
				_isDone = true;
			}
		}

		/// <summary>
		/// Adds the trackable.
		/// </summary>
		/// <param name="trackable">Trackable.</param>
		/// <param name="stage">Stage.</param>
		/// <param name="weight">Weight.</param>
		/// The higher the weight, the more significant its progress will be and more longer it will take on-average to complete.
		/// Trackables can only be added if StartLoading has not yet been called
		public void AddTrackable(ILoadingTrackable trackable, int stage, uint weight = 1)
		{
			if(_isStarted)
			{
				throw new Exception("Cannot add trackables once tracker has started");
			}

			if (!_trackables.ContainsKey(stage))
			{
				_stages.Add(stage);
				_trackables[stage] = new List<ILoadingTrackable>();
			}

			trackable.weight = weight;

			_trackables[stage].Add(trackable);
			_trackablesToLoad += trackable.weight;
		}

		/// <summary>
		/// Adds the deferred trackable.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="stage">Stage.</param>
		/// <param name="weight">Weight.</param>
		/// For deferring a trackable that is created at a later time, but progress know needs to tracked in the current stage
		/// Internally adds a DeferredLoadingTrackable. Trackables can only be added if StartLoading has not yet been called
		public void AddDeferredTrackable(string id, int stage, uint weight = 1)
		{
			if(_isStarted)
			{
				throw new Exception("Cannot add deferred trackables once tracker has started");
			}

			if(_deferredTrackables.ContainsKey(id))
			{
				throw new Exception(string.Format("Deferred trackable ID {0} already exists", id));
			}

			DeferredLoadingTrackable dltrackble = new DeferredLoadingTrackable();

			_deferredTrackables[id] = dltrackble;

			AddTrackable(dltrackble, stage, weight);
		}

		/// <summary>
		/// Sets the deferred trackable.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="trackable">Trackable.</param>
		/// Set the deferred trackable. This will begin it's progress/processing if the stage has already started
		public void SetDeferredTrackable(string id, ILoadingTrackable trackable)
		{
			if(!_deferredTrackables.ContainsKey(id))
			{
				Debug.LogWarningFormat("Set Failed - Deferred trackable ID {0} does not exist", id);
			}
			else
			{
				DeferredLoadingTrackable dltrackable = _deferredTrackables[id];

				_deferredTrackables.Remove(id);

				dltrackable.trackable = trackable;
			}
		}

		/// <summary>
		/// Cancels the deferred trackable.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// Cancel the deferred trackable. Deferred trackable will complete immediately
		public void CancelDeferredTrackable(string id)
		{
			if(!_deferredTrackables.ContainsKey(id))
			{
				Debug.LogWarningFormat("Cancel Failed - Deferred trackable ID {0} does not exist", id);
			}
			else
			{
				DeferredLoadingTrackable dltrackable = _deferredTrackables[id];

				_deferredTrackables.Remove(id);

				dltrackable.Cancel();
			}
		}

		/// <summary>
		/// Gets the current stage of the processing.
		/// </summary>
		/// <returns>The current stage.</returns>
		public int GetCurrentStage()
		{
			return _currentStage;
		}

		/// <summary>
		/// Sets an arbitrary text for a stage. Once the stage has begun, the listeners for OnStageTextChange will be invoked.
		/// </summary>
		/// <param name="stage">Stage.</param>
		/// <param name="text">Text.</param>
		/// Can be used to track sub progress, when there are trackbles that cannot be grouped together
		public void SetStageText(int stage, string text)
		{
			_stageText[stage] = text;
		}

		/// <summary>
		/// Gets the text of the current stage.
		/// </summary>
		/// <returns>The current stage text.</returns>
		public string GetCurrentStageText()
		{
			string text;
			_stageText.TryGetValue(_currentStage, out text);
			return text;
		}

		/// <summary>
		/// Adds the on progress listener.
		/// </summary>
		/// <param name="listener">Listener.</param>
		/// Subscribe for when the progress is updated
		public void AddOnProgressListener(Action<float> listener)
		{
			_onProgressEvent += listener;
		}

		/// <summary>
		/// Removes the on progress listener.
		/// </summary>
		/// <param name="listener">Listener.</param>
		public void RemoveOnProgressListener(Action<float> listener)
		{
			_onProgressEvent -= listener;
		}

		/// <summary>
		/// Adds the on stage change listener.
		/// </summary>
		/// <param name="listener">Listener.</param>
		/// Subscribe for when a new stage has begun
		public void AddOnStageChangeListener(Action<int> listener)
		{
			_onStageChangeEvent += listener;
		}

		/// <summary>
		/// Removes the on stage change listener.
		/// </summary>
		/// <param name="listener">Listener.</param>
		public void RemoveOnStageChangeListener(Action<int> listener)
		{
			_onStageChangeEvent -= listener;
		}

		/// <summary>
		/// Adds the on stage text change listener.
		/// </summary>
		/// <param name="listener">Listener.</param>
		/// Subscribe for when a stage with an assigned arbitrary text has begun
		public void AddOnStageTextChangeListener(Action<string> listener)
		{
			_onStageTextChangeEvent += listener;
		}

		/// <summary>
		/// Removes the on stage text change listener.
		/// </summary>
		/// <param name="listener">Listener.</param>
		public void RemoveOnStageTextChangeListener(Action<string> listener)
		{
			_onStageTextChangeEvent -= listener;
		}

		/// <summary>
		/// Adds the on complete listener.
		/// </summary>
		/// <param name="listener">Listener.</param>
		/// Subscribe for when the all trackables have completed
		public void AddOnCompleteListener(Action listener)
		{
			_onCompleteEvent += listener;
		}

		/// <summary>
		/// Removes the on complete listener.
		/// </summary>
		/// <param name="listener">Listener.</param>
		public void RemoveOnCompleteListener(Action listener)
		{
			_onCompleteEvent -= listener;
		}

		/// <summary>
		/// Update the progreess.
		/// </summary>
		public void Update()
		{
			if(_isStarted && _stages.Count > 0)
			{
				if(_currentStage != _stages[0])
				{
					_currentStage = _stages[0];

					InvokeStageChange();
					InvokeStageText();

					foreach (ILoadingTrackable trackable in _trackables[_currentStage])
					{
						trackable.StartLoad();
					}
				}

				_progress = 0;
				foreach (ILoadingTrackable trackable in _trackables[_currentStage])
				{
					if(trackable.isDone)
					{
						_trackblesLoaded += trackable.weight;
						_trackablesToRemove.Add(trackable);
					}
					else
					{
						_progress += trackable.progress * trackable.weight;
					}
				}

				if(_trackablesToRemove.Count > 0)
				{
					foreach(ILoadingTrackable trackable in _trackablesToRemove)
					{
						_trackables[_currentStage].Remove(trackable);
					}
					_trackablesToRemove.Clear();

					if(_trackables[_currentStage].Count <= 0)
					{
						_trackables.Remove(_currentStage);
						_stages.RemoveAt(0);
					}
				}

				_progress = (_progress + _trackblesLoaded) / _trackablesToLoad;

				if(_onProgressEvent != null && _onProgressEvent.GetInvocationList().Length > 0)
				{
					_onProgressEvent(_progress);
				}

				_isDone = _stages.Count <= 0;
				if(_isDone)
				{
					if(_onCompleteEvent != null && _onCompleteEvent.GetInvocationList().Length > 0)
					{
						_onCompleteEvent();
					}
				}
			}
		}

		/// <summary>
		/// Destory this instance.
		/// </summary>
		public void Destory()
		{
			Delegate.RemoveAll(_onProgressEvent, _onProgressEvent);
			Delegate.RemoveAll(_onStageChangeEvent, _onStageChangeEvent);
			Delegate.RemoveAll(_onStageTextChangeEvent, _onStageTextChangeEvent);
			Delegate.RemoveAll(_onCompleteEvent, _onCompleteEvent);
		}

		/// <summary>
		/// Invokes the stage change.
		/// </summary>
		private void InvokeStageChange()
		{
			if(_onStageChangeEvent != null && _onStageChangeEvent.GetInvocationList().Length > 0)
			{
				_onStageChangeEvent(_currentStage);
			}
		}

		/// <summary>
		/// Invokes the stage text change.
		/// </summary>
		private void InvokeStageText()
		{
			if(_stageText.ContainsKey(_currentStage))
			{
				if (_onStageTextChangeEvent != null && _onStageTextChangeEvent.GetInvocationList().Length > 0)
				{
					_onStageTextChangeEvent(_stageText[_currentStage]);
				}
			}
		}
	}
}
