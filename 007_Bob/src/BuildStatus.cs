namespace Bob {
	/// <summary>Result of a repository's pipeline.</summary>
	public enum BuildStatus {
		/// <summary>
		/// Default value, used before any pipeline result is known.
		/// </summary>
		None,
		Ok,
		Error,
		Processing,
		Pending
	}
}
