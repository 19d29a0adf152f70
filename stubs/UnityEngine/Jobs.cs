// Stand-in for Unity.Jobs (Unity job system): the IJob interface only; nothing schedules jobs.
namespace Unity.Jobs
{
	public interface IJob { void Execute(); }
}
