// Stand-in for UnityMainThreadDispatcher (an open-source Unity script): actions queued from any thread run in its Update.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
    private static UnityMainThreadDispatcher instance;

    private readonly Queue<Action> executionQueue = new Queue<Action>();

    // The one in the scene; the last one to wake.
    public static UnityMainThreadDispatcher Instance()
    {
        if (instance == null)
        {
            throw new Exception("There is no UnityMainThreadDispatcher in the scene.");
        }
        return instance;
    }

    void Awake()
    {
        instance = this;
    }

    public void Enqueue(Action action)
    {
        lock (executionQueue)
        {
            executionQueue.Enqueue(action);
        }
    }

    // Runs what was queued before this frame's Update; actions queued meanwhile wait for the next one.
    void Update()
    {
        Action[] actions;
        lock (executionQueue)
        {
            actions = executionQueue.ToArray();
            executionQueue.Clear();
        }
        foreach (Action action in actions)
        {
            action();
        }
    }
}
