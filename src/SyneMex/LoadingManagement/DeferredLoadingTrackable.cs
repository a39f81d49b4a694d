namespace SyneMex.LoadingManagement
{
	/// <summary>
	/// A loading trackable that can have it's trackable set at a later time.
	/// </summary>
	public class DeferredLoadingTrackable : ILoadingTrackable
	{
		private ILoadingTrackable _trackable;
		private bool _isStarted;
		private bool _isCanceled;

		/// <summary>
		/// Gets a value indicating whether this instance is done.
		/// </summary>
		/// <value><c>true</c> if this instance is done; otherwise, <c>false</c>.</value>
		/// DeferredLoadingTrackable returns true when either the set trackable has completed or it has been canceled.
		public bool isDone
		{
			get { return _isCanceled || _trackable != null && _trackable.isDone; }
		}

		/// <summary>
		/// Gets the progress.
		/// </summary>
		public float progress
		{
			get { return _isCanceled ? 1f : _trackable != null ? _trackable.progress : 0f; }
		}

		public uint weight { get; set; }

		/// <summary>
		/// Sets the trackable.
		/// </summary>
		/// <value>The trackable.</value>
		public ILoadingTrackable trackable 
		{
			set 
			{ 
				_trackable = value;

				if(_isStarted)
				{
					_trackable.StartLoad();
				}
			}
		}

		/// <summary>
		/// Starts the load of the set trackable.
		/// </summary>
		public void StartLoad()
		{
			_isStarted = true;

			if(_trackable != null)
			{
				_trackable.StartLoad();
			}
		}

		/// <summary>
		/// Cancels the loading of the set trackable.
		/// </summary>
		public void Cancel()
		{
			_isCanceled = true;
			//isDone equal true even if the trackable is null
		}
	}
}
