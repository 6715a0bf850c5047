namespace ScriptPlanning;

/// <summary>
/// Kahn's algorithm over vertices 0..size-1. An edge from start to end places start before end.
/// </summary>
internal class TopologicalSorter
{
    private readonly int _size;
    private readonly List<int>[] _adjacencyList;
    private readonly int[] _inDegree;

    public TopologicalSorter(int size)
    {
        this._size = size;
        this._adjacencyList = new List<int>[size];
        for (int index = 0; index < size; index++)
        {
            this._adjacencyList[index] = new List<int>();
        }
        this._inDegree = new int[size];
    }

    public int AddVertex(int vertex)
    {
        return vertex;
    }

    /// <summary>
    /// Both indices must lie in 0..size-1. Duplicate edges raise the in-degree twice and are also
    /// decremented twice, so they sort normally.
    /// </summary>
    public void AddEdge(int start, int end)
    {
        _adjacencyList[start].Add(end);
        _inDegree[end]++;
    }

    /// <summary>
    /// Sort works on a copy of the in-degrees, so it can be called again after more edges are
    /// added.
    /// </summary>
    public int[] Sort()
    {
        // Create a result array
        var result = new int[_size];

        // Create a copy of in-degree array since we'll modify it
        var inDegreeCopy = (int[])_inDegree.Clone();

        // Queue for vertices with no incoming edges
        var queue = new Queue<int>(_size);
        int resultIndex;

        // Add all vertices with no incoming edges to queue
        for (int i = 0; i < _size; i++)
        {
            if (inDegreeCopy[i] == 0)
            {
                // The FIFO queue keeps independent vertices in index order. Example: size 3 with
                // no edges yields 0, 1, 2.
                queue.Enqueue(i);
            }
        }

        // Process the queue
        resultIndex = 0;

        while (queue.Count > 0)
        {
            // Get the next vertex
            var current = queue.Dequeue();
            result[resultIndex++] = current;

            // For each neighbor
            foreach (var neighbor in _adjacencyList[current])
            {
                // Reduce in-degree
                inDegreeCopy[neighbor]--;

                // If in-degree becomes 0, add to queue
                if (inDegreeCopy[neighbor] == 0)
                {
                    queue.Enqueue(neighbor);
                }
            }
        }

        // If we haven't visited all vertices, there's a cycle
        if (resultIndex < _size)
        {
            // Just return vertices in any order for cyclic dependencies
            for (var i = 0; i < _size; i++)
            {
                // A vertex that was never queued still has a positive in-degree. Appending those
                // in index order puts each vertex in the result exactly once.
                if (inDegreeCopy[i] > 0)
                {
                    result[resultIndex++] = i;
                }
            }
        }

        return result;
    }
}
