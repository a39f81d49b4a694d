using UnityEngine;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// A game server request: done when its answer has filled the models (<see cref="LoadingTrackable.Done"/> from the request's
	/// complete callback). A failed request stays not done: the request logs (and shows) its error.
	/// </summary>
	public abstract class ServerTrackable : LoadingTrackable
	{
		protected AsyncOperation _operation;

		protected override float OperationProgress
		{
			get { return _operation != null ? _operation.progress : 0f; }
		}
	}
}
