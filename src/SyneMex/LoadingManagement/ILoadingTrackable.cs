namespace SyneMex.LoadingManagement 
{
	/// <summary>
	/// Interface that describes an object that invokes an
	/// asynchronous process that we need to track the
	/// progress of in a <see cref="LoadingManager"/>
	/// </summary>
	public interface ILoadingTrackable 
	{
		/// <summary>
		/// A normalized value indicating how close this load
		/// operation is to being considered complete
		/// </summary>
		/// <value>
		/// A value between 0.0 and 1.0, where 0.0 is 0% complete
		/// and 1.0 is 100% complete.
		/// </value>
		float progress { get; }

		/// <summary>
		/// Is this load operation complete?
		/// </summary>
		/// <value>
		/// <c>true</c> if is done; otherwise, <c>false</c>.
		/// </value>
		bool isDone { get; }

		/// <summary>
		/// Represents how important this operation is to the
		/// overall progress normalization, where weight x value = actual progress
		/// </summary>
		/// <value>The weight.</value>
		uint weight { get; set; }
		void StartLoad();
	}
}
