/*
 * Abstract state behaviour whose IsActive property reads and writes the abstract Enabled property,
 * unless a subclass overrides it.
 */
namespace ZaldeLix.Identifiable
{
	public abstract class EnableableStateBehaviour : StateBehaviour, IEnableable
	{
		public abstract bool Enabled
		{
			get;
			set;
		}
		
		public virtual bool IsActive
		{
			get
			{
				return Enabled;
			}
			set
			{
				Enabled = value;
			}
		}
	}
}
