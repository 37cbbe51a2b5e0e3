/// <summary>
/// Links caller-owned nodes into a first-in first-out queue, so the queue never allocates a node
/// itself. Enqueueing overwrites a node's next link, so a node can be in at most one queue at a
/// time. Count moves with each link and unlink, and taking from an empty queue gives null.
/// </summary>
public class SimpleQueueNode<T>
{
    public T data;
    public SimpleQueueNode<T> next;
}

/// <summary>
/// A queue of reusable nodes, linked through their next field.
/// </summary>
public class SimpleQueue<T>
{
    private SimpleQueueNode<T> m_head;
    private SimpleQueueNode<T> m_tail;

    public int Count { get; private set; }

    public void enqueue(SimpleQueueNode<T> node)
    {
        node.next = null;
        if (m_tail == null)
        {
            m_head = node;
        }
        else
        {
            m_tail.next = node;
        }
        m_tail = node;
        Count++;
    }

    public SimpleQueueNode<T> dequeue()
    {
        SimpleQueueNode<T> node = m_head;
        if (node != null)
        {
            m_head = node.next;
            if (m_head == null)
            {
                m_tail = null;
            }
            Count--;
        }
        return node;
    }

    public SimpleQueueNode<T> get_first_node()
    {
        return m_head;
    }
}
