/// <summary>
/// The user's cloud account.
/// </summary>
public class CloudUser
{
	public static CloudUser InstanceSDK { get; } = new CloudUser();

	/// <summary>
	/// The account used before signing in.
	/// </summary>
	public Account Anonymous = new Account();

	public class Account
	{
		/// <summary>
		/// The videos recorded.
		/// </summary>
		public int RecordedVids;

		/// <summary>
		/// Set when there is something to sync.
		/// </summary>
		public bool Dirty;
	}
}
