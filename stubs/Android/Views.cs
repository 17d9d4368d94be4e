// Stand-in for the Android OS: the views that the layouts hold, toasts, colours, and the colour-matrix
// arithmetic of Android.Graphics, with only the members that the app calls.
using System;
using System.Globalization;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;

namespace Android.Views
{
    public class View
    {
        public int Id { get; internal set; }
        internal string IdName;
        bool enabled = true;
        public bool Enabled { get => enabled; set { Device.Current.CheckUiThread(); enabled = value; } }
        public Drawable Background { get; } = new Drawable();
        public event EventHandler Click;

        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        protected virtual string Shows => "";

        public override string ToString() =>
            IdName + " " + GetType().Name + Shows + (Enabled ? " enabled" : " disabled")
            + (Background.Filter == null ? "" : " filter " + Background.Filter);
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        string text = "";
        public string Text { get => text; set { Device.Current.CheckUiThread(); text = value; } }
        protected override string Shows => " \"" + Text + "\"";
    }

    public class Button : TextView { }

    public class EditText : TextView
    {
        internal bool Password;
        protected override string Shows => Password ? " \"" + new string('*', Text.Length) + "\"" : base.Shows;
    }

    public class ImageView : Android.Views.View { }

    public class ImageButton : ImageView { }

    public class ProgressBar : Android.Views.View
    {
        public int Max { get; set; } = 100;
        /// <summary>
        /// Progress is kept exactly as given, whereas Android's ProgressBar clamps it to the range
        /// 0 to Max.
        /// </summary>
        public int Progress { get; set; }
        protected override string Shows => " " + Progress + "/" + Max;
    }

    public enum ToastLength { Short, Long }

    public class Toast
    {
        string text;

        /// <summary>
        /// The context and duration are ignored, and Show prints the text instead of displaying it.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show() => Device.Current.Print("toast: " + text);
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb) { this.argb = argb; }

        /// <summary>
        /// Reads only hex, with or without '#', and gives six digits an opaque alpha, whereas
        /// Android also accepts colour names and throws on hex without '#'.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            var hex = colorString.TrimStart('#');
            return new Color((int)uint.Parse(hex.Length == 6 ? "FF" + hex : hex, NumberStyles.HexNumber));
        }

        public int ToArgb() => argb;

        public override string ToString() => "#" + argb.ToString("X8");
    }

    public class PorterDuff
    {
        public enum Mode { SrcAtop = 9 }
    }

    public class ColorFilter { }

    public class ColorMatrixColorFilter : ColorFilter
    {
        /// <summary>
        /// The matrix is ignored, whereas Android's filter keeps a copy of its values.
        /// </summary>
        public ColorMatrixColorFilter(ColorMatrix matrix) { }
    }

    /// <summary>A 4x5 matrix, row by row, that turns the colour [R, G, B, A, 1] into the new [R', G', B', A'].</summary>
    public class ColorMatrix
    {
        readonly float[] array = new float[20];

        public ColorMatrix()
        {
            array[0] = array[6] = array[12] = array[18] = 1;
        }

        public ColorMatrix(float[] src)
        {
            Array.Copy(src, array, 20);
        }

        public float[] GetArray() => array;

        /// <summary>0 makes the colour grey, 1 leaves it.</summary>
        public void SetSaturation(float sat)
        {
            Array.Clear(array);
            float invSat = 1 - sat;
            float[] lum = { 0.213f * invSat, 0.715f * invSat, 0.072f * invSat };
            for (int row = 0; row < 3; row++)
            {
                Array.Copy(lum, 0, array, row * 5, 3);
                array[row * 6] += sat;
            }
            array[18] = 1;
        }

        /// <summary>this = postmatrix * this: postmatrix acts on what this matrix gives.</summary>
        public void PostConcat(ColorMatrix postmatrix)
        {
            var a = postmatrix.GetArray();
            var b = (float[])array.Clone();
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 5; col++)
                {
                    float sum = col == 4 ? a[row * 5 + 4] : 0;
                    for (int k = 0; k < 4; k++)
                        sum += a[row * 5 + k] * b[k * 5 + col];
                    array[row * 5 + col] = sum;
                }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        internal Color? Filter;

        /// <summary>
        /// The mode is ignored and only the colour is kept.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { Filter = color; }
        public void ClearColorFilter() { Filter = null; }
    }
}
