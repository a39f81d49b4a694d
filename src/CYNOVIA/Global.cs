namespace CYNOVIA 
{
    /// <summary>
    /// A set of constant strings or readonly references to strings that reference global paths.
    /// </summary>
    public static class Global 
	{
		#region Public Interface

		/// <summary>
		/// <para>The resource path to load the runtime configuration asset.</para>
		/// </summary>
		public readonly static string RUNTIME_CONFIG_RESOURCE_PATH = "Configuration/InitialConfig";

		#endregion

    } // end class Global

} // end namespace CYNOVIA
