/*
 * Pairs BaseRequest with BaseResponse for one fixed server endpoint, with error display switched
 * off.
 */
using Mineria.Network;
using UnityEngine;

public sealed class BaseRequestExchange : ServerRequest<BaseRequest, BaseResponse>
{
	public BaseRequestExchange() : base(137, "7R/Communication/ActionMapContent")
	{
		SetShowErrors(false);
	}
}
