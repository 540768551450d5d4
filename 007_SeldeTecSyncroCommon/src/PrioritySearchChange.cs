/*
 * Abstract shared base for the two search-term change types, adding nothing.
 */
namespace SeldeTec.Syncro.Common
{
	public abstract class PrioritySearchChange : VersionedItem
	{
		protected PrioritySearchChange()
		{
		}
	}
}
