/*
 * Runs a pending in-app purchase through its own scene. SetPendingItem stores the purchase in a
 * static field and navigates, and Start shows the shop and a blocking dialog, then starts the
 * startup controller. When the controller reports its state, a stored purchase goes to
 * PendingTransactionChecker, and once that finishes the app moves to the home scene after a delay
 * of 3.
 */
using Mineria.GUI;
using Mineria.Utils;
using SH.GUI.Dialog;

namespace SH.Scene
{
  // Scene for iap
  public sealed class WP8IAPScene : BaseScene
  {
    private static PurchaseManager.PurchaseInfo _sBuyData;
    
    private StartupController _mStartupController;
    private BlockingDialog _mBlockingDialog;
    private ShopDialog _mShopDialog;
    private PurchaseManager.PurchaseInfo _mBuyData;

    public static void SetPendingItem(PurchaseManager.PurchaseInfo wp8BuyData)
    {
      _sBuyData = wp8BuyData;
      MainScene.SetPendingView(Constants.SCENE_NAME_IAP);
      SceneManager.NavigateTo(Constants.SCENE_NAME_MAIN, Constants.SCENE_NAME_IAP);
    }

    protected override void Start()
    {
      base.Start();
      GameViewHelper.SetRootObject(this.FindChildByName("OverlayTop_BG"));
      ManagedSocket.RemoveAll(true);
      HideLoading();

      _mShopDialog = ShopDialog.Show();
      _mBlockingDialog = BlockingDialog.CreateBlockingDialog();
      // The static purchase is copied before the controller starts, so OnVerificationEnded reads
      // the instance copy.
      _mBuyData = _sBuyData;
      _mStartupController = new StartupController();
      _mStartupController.AddStateListener(new ValueCallback<bool>(OnVerificationEnded));
      _mStartupController.Start(false);
    }

    private void OnVerificationEnded(bool isSuccess)
    {
      if (_mBuyData != null)
      {
        var data = _mBuyData;
        PendingTransactionChecker.ProcessRequest(data, () =>
        {
          UpdateManager.BeginInvoke(OnSceneComplete, 3);
        });
      }
    }

    private static void OnSceneComplete()
    {
      SceneManager.NavigateTo(Constants.SCENE_NAME_HOME); 
    }

    protected override void _DisposeInternal()
    {
      ResourceHelper.DestroyAndClear(ref _mStartupController);
      ResourceHelper.DestroyAndClear(ref _mBlockingDialog);
      ResourceHelper.DestroyAndClear(ref _mShopDialog);
      base._DisposeInternal();
    }
  }
}
