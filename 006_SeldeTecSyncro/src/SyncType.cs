#region Using
#endregion

#region SeldeTec.Syncro
namespace SeldeTec.Syncro
{
	/// <summary>
	/// Defines the sync type
	/// </summary>
	public enum SyncType
	{
		/// <summary>
		/// App closing sync
		/// </summary>
		AppClosing,
		/// <summary>
		/// The general sync
		/// </summary>
		AppGeneral
	}
}
#endregion
