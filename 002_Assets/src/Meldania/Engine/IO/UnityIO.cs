/*
 * Keeps a shared list of running jobs and polls them each frame from one component, created on the
 * first Load.
 */
using UnityEngine;
using System.Collections.Generic;

// Starts IOInstructions as UnityIOJobs and runs them each frame on a hidden, kept object.
public static class UnityIO
{
    class Runner : MonoBehaviour
    {
        void Update()
        {
            // Iterates over a copy because finished jobs are removed from the list during the
            // loop.
            foreach (UnityIOJob job in jobs.ToArray())
            {
                if (job.Update())
                    jobs.Remove(job);
            }
        }
    }

    static readonly List<UnityIOJob> jobs = new List<UnityIOJob>();
    static Runner runner;

    public static UnityIOJob Load(IOInstruction instruction)
    {
        if (runner == null)
        {
            GameObject go = new GameObject(typeof(UnityIO).Name);
            // Keeps the runner alive across scene loads so jobs continue.
            Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<Runner>();
        }
        UnityIOJob job = new UnityIOJob(instruction);
        jobs.Add(job);
        return job;
    }
}
