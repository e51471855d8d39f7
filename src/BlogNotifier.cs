/*
 * Opens the current blog URL in a web dialog inside a host dialog. If no host is given, an open
 * full-screen dialog is reused, or else a red one is shown. When a URL exists, it also records the
 * latest blog as read, refreshes the unread count and passes that blog ID to an AcceptGiftRequest.
 */
using SH.GUI.Dialog;
using Mineria.GUI;

public sealed partial class BlogNotifier
{
    public static void ShowLatestBlog(IHostingDialog pHost)
    {
        BlogDialogState lState = new BlogDialogState();
        lState.host = pHost;

        if (lState.host == null)
        {
            lState.host = UIDialog.GetFirstDialogOfType(typeof(SH.GUI.Dialog.FullScreenDialog)) as IHostingDialog;

            if (lState.host == null)
            {
                lState.host = SH.GUI.Dialog.FullScreenDialog.ShowRed();
            }
        }

        string lUrl = BlogInfo.Current.Url;

        // With an empty URL nothing is shown or marked read, although a fallback host may already
        // be open.
        if (!string.IsNullOrEmpty(lUrl))
        {
            lState.host.Title = Localization.Get("Whispering Winds");

            WebDialog.Show(lState.host, lUrl).OnDialogClosed += lState.OnBlogClosed;

            Player.Current.Gifts.LastBlogRead = BlogInfo.Current.LatestBlog;

            Player.Current.RefreshUnreadBlogs();

            new AcceptGiftRequest().WithRequest(new AccountRequestBody()
            {
                LastBlogID = BlogInfo.Current.LatestBlog
            });
        }
    }

    private sealed partial class BlogDialogState
    {
        internal IHostingDialog host;

        /// <summary>
        /// Runs when the web dialog closes and clears the host's loading flag.
        /// </summary>
        internal void OnBlogClosed(UIDialog dialog)
        {
            host.IsLoading = false;
        }
    }
}
