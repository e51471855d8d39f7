/*
 * Declares a server request that sends AccountRequestBody and expects
 * BuildingUpgradeCompletedTask, with code 126.
 */
using Mineria.Network;
using Mineria.Utils;
using UnityEngine;

public sealed class NotificationSettingRequest : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
{
    public NotificationSettingRequest() : base(126, StringTable.Get(-474691831))
    {
    }
}
