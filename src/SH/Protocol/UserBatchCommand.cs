/*
 * Request built with 100 and "UserBatch" and error display turned off; Execute passes its
 * priority, payload and preceding time to DialogManager.
 */
using System;

namespace SH.Protocol
{
public class UserBatchCommand : TypedRequest
{
	public UserBatchCommand() : base(100, "UserBatch")
	{
		SetShowErrors(false);
	}
	
	public static void Execute(int priority, object obj, DateTime precedingTime)
	{
		DialogManager.GetInstance().Execute(priority, obj, typeof(UserBatchCommand), precedingTime);
	}
}
}
