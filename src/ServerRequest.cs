/*
 * Holds a typed request and response for one server action, queues or sends itself through a
 * ManagedSocket, and dispatches the result. Handle(object) stores the response cast to T1.
 * Handle(ManagedSocket) raises the response error when ShowErrors is on, runs the immediate
 * handler at once, and schedules the deferred handler on UpdateManager. Handlers are cleared after
 * running, so each fires at most once per assignment. New requests default to showing errors,
 * foreground delivery and non-async.
 */
using System;
using Mineria.Data;
using Mineria.Network;
using UnityEngine;

public class ServerRequest<T0, T1> 
    : DisposableObject, IItemHandler
    where T0 : BaseRequest, new()
    where T1 : BaseResponse, new()
{
    protected int Code;
    protected string Url;
    protected T0 Request;
    protected T1 Response;

    private ResponseCallback _immediateHandler;
    private ResponseCallback _deferredHandler;
    private bool _showErrors;
    private bool _useForeground;
    private bool _isAsync;

    public ServerRequest(int _iAction, string _sActionName)
        : base()
    {
        this.Code = _iAction;
        this.Url = _sActionName;

        SetShowErrors(true);
        SetUseForeground(true);
        SetAsync(false);
    }

    public ResponseCallback GetImmediateHandler()
    {
        return _immediateHandler;
    }

    public void SetImmediateHandler(ResponseCallback _value)
    {
        _immediateHandler = _value;
    }

    public ResponseCallback GetDeferredHandler()
    {
        return _deferredHandler;
    }

    public void SetDeferredHandler(ResponseCallback _value)
    {
        _deferredHandler = _value;
    }

    public bool GetShowErrors()
    {
        return _showErrors;
    }

    public void SetShowErrors(bool _value)
    {
        _showErrors = _value;
    }

    public bool GetUseForeground()
    {
        return _useForeground;
    }

    public void SetUseForeground(bool _value)
    {
        _useForeground = _value;
    }

    public bool IsAsync
    {
        get { return _isAsync; }
    }

    public void SetAsync(bool _value)
    {
        _isAsync = _value;
    }

    public ServerRequest<T0, T1> WithRequest(T0 reqParams)
    {
        return Send(reqParams, null);
    }

    /// <summary>
    /// A null world name comes from WithRequest; if no socket is found, nothing is sent and only
    /// Request has changed. Foreground requests are enqueued, the rest are sent directly.
    /// </summary>
    public ServerRequest<T0, T1> Send(T0 _reqParams, string _worldName)
    {
        this.Request = _reqParams;

        ManagedSocket hostConnection = ManagedSocket.Find(_worldName);
        if (hostConnection != null)
        {
            if (GetUseForeground())
            {
                hostConnection.Enqueue(this);
            }
            else
            {
                hostConnection.Send(this);
            }
        }

        return this;
    }

    protected override void _DisposeInternal()
    {
    }

    public void Handle(ManagedSocket _client)
    {
        // An error is raised only when a response exists with Error set and ShowErrors is on;
        // handlers still run afterward with that same response.
        if ((Response != null) && (Response.Error != null))
        {
            if (GetShowErrors())
            {
                ManagedSocket.RaiseError(Response.Error);
            }
        }

        // The immediate handler runs right away and is cleared, so a second Handle call does not run
        // it again.
        if (GetImmediateHandler() != null)
        {
            GetImmediateHandler()(Response, _client);
            SetImmediateHandler(null);
        }

        // The deferred handler runs later through UpdateManager. It is checked again inside the
        // delegate, because it may have been cleared between scheduling and running.
        if (GetDeferredHandler() != null)
        {
            Mineria.Utils.UpdateManager.BeginInvoke(delegate()
            {
                if (GetDeferredHandler() != null)
                {
                    GetDeferredHandler()(Response, _client);
                    SetDeferredHandler(null);
                }
            });
        }
    }

    public int ActionCode
    {
        get { return Code; }
    }

    public string ActionUrl
    {
        get { return Url; }
    }

    public object RequestData
    {
        get { return Request; }
    }

    public object ResponseData
    {
        get { return Response; }
    }

    public void Handle(object value)
    {
        // The as-cast leaves Response null for a value of another type; Handle(ManagedSocket) then
        // skips error reporting and passes null to the handlers.
        Response = value as T1;
    }

    public Type RequestType
    {
        get { return typeof(T0); }
    }

    public Type ResponseType
    {
        get { return typeof(T1); }
    }

    /// <summary>
    /// The explicit interface member only reports the async flag set through SetAsync.
    /// </summary>
    bool IItemHandler.Handle()
    {
        return IsAsync;
    }

    /// <summary>
    /// Both the immediate and the deferred handler use this signature, receiving the typed
    /// response, possibly null, and the socket.
    /// </summary>
    public delegate void ResponseCallback(T1 result, ManagedSocket _client);
}
