using Android.Content;
using Android.Graphics;
using Android.Views;

namespace AndroidUpdater.Helpers
{
    class UIHelper
    {
        /// <summary>
        /// enables or disables the view; a disabled one is shown through the given colour
        /// </summary>
        public static void setImageButtonEnabled(Context ctxt, View item, int colorResId, bool enabled)
        {
            item.Enabled = enabled;

            if (enabled)
            {
                item.Background.ClearColorFilter();
            }
            else
            {
                item.Background.SetColorFilter(ctxt.GetColor(colorResId), PorterDuff.Mode.SrcAtop);
            }
        }
    }
}
