using UnityEngine;
using Mineria.Utils;

namespace Mineria.GUI
{
    /// <summary>
    /// Controls screen scaling so that unity is the same on major devices.
    /// </summary>
    public class UIRootScale
    {
        /// <summary>
        /// Update UIRoot automatic scaling.
        /// </summary>
        /// <param name="PhoneHeight">Desired iPhone height.</param>
        /// <param name="TabletHeight">Desired iPad height.</param>
        static public int UpdateUIRoot(UIRoot r,int PhoneHeight,int TabletHeight,int MinimalWidth)
        {
            // The height is fixed on mobiles; other device classes keep the heights already set on
            // the root.
            r.scalingStyle=UIRoot.Scaling.ConstrainedOnMobiles;

            switch(AppEnvironment.GetDeviceClass())
            {
                case AppEnvironment.DeviceType.Phone:
                    r.manualHeight=r.minimumHeight=r.maximumHeight=PhoneHeight;
                    break;
                case AppEnvironment.DeviceType.Tablet:
                    r.manualHeight=r.minimumHeight=r.maximumHeight=TabletHeight;
                    break;
            }

            // Integer division. For example, height 640 on a 1136x640 screen gives width 1136; a
            // narrower screen raises the height so the width is at least MinimalWidth.
            var width=r.manualHeight*Screen.width/Screen.height;
            if(width<MinimalWidth)
            {
                r.manualHeight=r.minimumHeight=r.maximumHeight=MinimalWidth*Screen.height/Screen.width;
                width=MinimalWidth;
            }

            return width;
        }
    }
}
