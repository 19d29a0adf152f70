/*
 * Contract for a priority queue node: its priority, insertion order and current queue position.
 */
namespace Priority_Queue
{
    public interface IPriorityQueueNode
    {
        Priority Priority { get; }

        long InsertionIndex { get; set; }

        int QueueIndex { get; set; }
    }
}
