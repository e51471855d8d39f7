/*
 * Runs IMarchRequest path searches on the .NET thread pool. BeginFindPath creates a fresh T0,
 * starts it with the arguments and the current route, then queues a worker that drives it.
 * EndFindPath blocks on the request's wait handle and reads the path, and FindPath does both back
 * to back. The route is shared state that each later request takes when it begins.
 */
using Mineria.Data;
using System.Collections.Generic;

/// <summary>
/// The new() constraint lets Activator.CreateInstance build one request per call.
/// </summary>
public sealed class AsyncRequestRunner<T0> : DisposableObject, IPathFinder where T0 : IMarchRequest, new()
{
    #region Private

    IPathRoute mRoute;

    #endregion
    #region Public

    public IPathRoute Route
    {
        get { return mRoute; }
        set { mRoute = value; }
    }

    public IPathRoute GetRoute()
    {
        return mRoute;
    }

    public void SetRoute(IPathRoute route)
    {
        mRoute = route;
    }

    public List<Point> FindPath(int imageTypeId, int packageId, int level, int minX, int minY, int width)
    {
        // This blocks the caller until the worker finishes, so FindPath is synchronous.
        System.IAsyncResult result = BeginFindPath(imageTypeId, packageId, level, minX, minY, width, null);
        List<Point> info = EndFindPath(result);
        ResourceHelper.DestroyAndClear<System.IAsyncResult>(ref result);
        return info;
    }

    public System.IAsyncResult BeginFindPath(int imageTypeId, int packageId, int level, int minX, int minY, int width, object state)
    {
        T0 t0 = System.Activator.CreateInstance<T0>();
        // The route is handed over at this point, so changing Route later does not affect a
        // request already begun.
        t0.BeginMarch(imageTypeId, packageId, level, minX, minY, width, mRoute, state);
        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(IAsynOperation), t0);
        return (System.IAsyncResult)t0;
    }

    public List<Point> EndFindPath(System.IAsyncResult asyncResult)
    {
        List<Point> result = null;
        // WaitOne with no timeout waits indefinitely. The result stays null only if WaitOne
        // returns false.
        if (asyncResult.AsyncWaitHandle.WaitOne())
        {
            result = (asyncResult as IMarchRequest).__n000d09d607ed9b4047968ad0();
        }
        return result;
    }

    /// <summary>
    /// Calls __n000d09d607ed9b4047968ad0 repeatedly until the request reports IsCompleted. Any
    /// exception is logged as a warning, followed by EndMarch, and is not rethrown.
    /// </summary>
    private void IAsynOperation(object p)
    {
        IMarchRequest cb = p as IMarchRequest;
        try
        {
            while (!cb.IsCompleted)
            {
                cb.__n000d09d607ed9b4047968ad0();
            }
        }
        catch (System.Exception e)
        {
            DebugLog.LogWarning(e.ToString(), new object[0]);
            cb.EndMarch();
        }
    }
    #endregion
    #region DisposableObject methods
    /// <summary>
    /// Disposal only drops the route reference.
    /// </summary>
    protected override void _DisposeInternal()
    {
        mRoute = null;
    }
    #endregion
}
