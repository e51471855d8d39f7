using System;
using System.Collections.Generic;
using Mineria.Network;
using Mineria.Utils;

/// <summary>
/// Queues the city commands that the client has already applied and sends them in one batch
/// request (UserBatchCommand, 100). Commands queued in the same frame go out together; Flush and
/// the calls after a gem spend send at once.
/// </summary>
public sealed class DialogManager
{
	/// <summary>
	/// Called with the reply of a batch the server refused: the city the client shows is then out
	/// of step with the server.
	/// </summary>
	public delegate void LifecycleHandler(BaseResponse response);

	private static DialogManager s_instance;

	private List<CommandBatchRequest.Command> _rgPending = new List<CommandBatchRequest.Command>();
	private List<Type> _rgPendingTypes = new List<Type>();
	private List<LifecycleHandler> _rgLifecycle = new List<LifecycleHandler>();
	private object _flushToken;

	public static DialogManager GetInstance()
	{
		if (s_instance == null)
		{
			s_instance = new DialogManager();
		}
		return s_instance;
	}

	/// <summary>
	/// Drops the queue without sending it; callers flush first.
	/// </summary>
	public static void Shutdown()
	{
		if (s_instance != null)
		{
			s_instance._CancelFlush();
			s_instance = null;
		}
	}

	public void RegisterLifecycleHandler(LifecycleHandler handler)
	{
		if (handler != null && !_rgLifecycle.Contains(handler))
		{
			_rgLifecycle.Add(handler);
		}
	}

	/// <summary>
	/// Queues a command; requestType is the TypedRequest that carries the batch.
	/// </summary>
	public void Execute(int type, object data, Type requestType, DateTime time)
	{
		_rgPending.Add(new CommandBatchRequest.Command { Type = type, Data = data, Time = time });
		_rgPendingTypes.Add(requestType);
		if (_flushToken == null)
		{
			_flushToken = UpdateManager.BeginInvoke(Flush);
		}
	}

	/// <summary>
	/// Sends every queued command, consecutive commands of one request type in one request.
	/// </summary>
	public void Flush()
	{
		_CancelFlush();
		int start = 0;
		for (int i = 1; i <= _rgPending.Count; i++)
		{
			if (i == _rgPending.Count || _rgPendingTypes[i] != _rgPendingTypes[start])
			{
				_Send(_rgPendingTypes[start], _rgPending.GetRange(start, i - start).ToArray());
				start = i;
			}
		}
		_rgPending.Clear();
		_rgPendingTypes.Clear();
	}

	private void _Send(Type requestType, CommandBatchRequest.Command[] commands)
	{
		TypedRequest request = (TypedRequest)Activator.CreateInstance(requestType);
		request.SetDeferredHandler(_OnBatchResponse);
		request.WithRequest(new CommandBatchRequest { Commands = commands });
	}

	private void _OnBatchResponse(BaseResponse response, ManagedSocket client)
	{
		if (!BaseResponse.SUCCESS(response))
		{
			for (int i = 0; i < _rgLifecycle.Count; i++)
			{
				_rgLifecycle[i](response);
			}
		}
	}

	private void _CancelFlush()
	{
		if (_flushToken != null)
		{
			UpdateManager.CancelInvoke(_flushToken);
			_flushToken = null;
		}
	}
}
