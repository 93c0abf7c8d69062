/*
 * Base for named tasks that subclasses start and stop, reporting each status change to the
 * StatusChange delegate.
 */
namespace workplace
{
	public abstract class INorneniaAsyncTask
	{
		private TaskStatus status;
		public TaskStatusChange StatusChange;

		public TaskStatus Status
		{
			get
			{
				return this.status;
			}
			set
			{
				// Setting the same status again raises nothing.
				if (this.status != value)
				{
					this.status = value;
					if (this.StatusChange != null)
					{
						this.StatusChange(this);
					}
				}
			}
		}

		public abstract void Start();
		public abstract void Stop();
		public abstract string Name { get; }
	}
}
