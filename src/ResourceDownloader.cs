/*
 * Starts downloads as they are queued and, in a coroutine, waits for them and hands each finished
 * text to its callback. Enqueue begins the request at once, and Run is meant to be driven as a
 * coroutine after the tasks are queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class ResourceDownloader
{
    private List<DownloadTask> _tasks = new List<DownloadTask>();

    public void Enqueue(string url, Action<string> callback)
    {
        var task = new DownloadTask();
        task.Url = url;
        task.Callback = callback;
        // The request starts as soon as it is created, before Run is called.
        task.Request = new WWW(url);
        _tasks.Add(task);
    }

    public IEnumerator Run(int timeoutMs)
    {
        bool finished = false;
        DateTime startedAt = DateTime.UtcNow;
        // Polls every 0.2 seconds until all requests finish or the time limit passes: a limit of
        // 5000 ms allows about 25 polls. With no tasks, the first pass finishes without yielding.
        // A limit of 0 or less skips the loop.
        while (!finished && (DateTime.UtcNow - startedAt).TotalMilliseconds < timeoutMs)
        {
            finished = true;
            foreach (var task in _tasks)
            {
                finished &= task.Request.isDone;
            }
            if (!finished)
            {
                yield return new WaitForSeconds(0.2f);
            }
        }

        foreach (var task in _tasks)
        {
            // Only requests that finished with no error reach their callbacks. Requests still
            // running at the timeout are skipped.
            if (task.Callback != null && task.Request.isDone && string.IsNullOrEmpty(task.Request.error))
            {
                try
                {
                    // Exceptions from callbacks are caught, so one failing callback does not stop
                    // the rest. The task list is not cleared, so calling Run again delivers the
                    // callbacks again.
                    task.Callback(task.Request.text);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    private sealed class DownloadTask
    {
        public string Url;
        public WWW Request;
        public Action<string> Callback;
    }
}
