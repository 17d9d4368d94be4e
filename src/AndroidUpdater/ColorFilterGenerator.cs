/*
 * Builds Android color filters from hue and saturation amounts. The one-argument overloads start
 * from an identity ColorMatrix and wrap the result in a ColorMatrixColorFilter. The two-argument
 * overloads clamp the input and post-concatenate a 5x4 matrix onto a caller-supplied ColorMatrix,
 * so several adjustments can be stacked on one matrix.
 */
using System;

namespace AndroidUpdater
{
    public class ColorFilterGenerator
    {
        public static Android.Graphics.ColorFilter adjustHue(float value)
        {
            Android.Graphics.ColorMatrix cm = new Android.Graphics.ColorMatrix();

            // The input is in degrees and is clamped to [-180, 180] inside this call.
            adjustHue(cm, value);

            return new Android.Graphics.ColorMatrixColorFilter(cm);
        }
        public static Android.Graphics.ColorFilter adjustSaturation(float value)
        {
            Android.Graphics.ColorMatrix cm = new Android.Graphics.ColorMatrix();
            // This overload does not clamp; the platform's SetSaturation takes a factor where 0
            // gives grayscale and 1 leaves colors unchanged.
            cm.SetSaturation(value);

            return new Android.Graphics.ColorMatrixColorFilter(cm);
        }

        public static void adjustHue(Android.Graphics.ColorMatrix cm, float value)
        {
            // Clamps the value to [-180, 180] degrees and converts it to radians, so 90 becomes
            // 0.5π and 400 becomes π.
            value = cleanValue(value, 180f) / 180f * (float)Math.PI;
            // A zero angle leaves the matrix untouched, because the rotation would be identity.
            if (value != 0)
            {
                float cosVal = (float)Math.Cos(value);
                float sinVal = (float)Math.Sin(value);
                float lumR = 0.213f;
                float lumG = 0.715f;
                float lumB = 0.072f;
                float[] mat = new float[] {
                lumR + cosVal * (1 - lumR) + sinVal * (-lumR),lumG + cosVal * (-lumG) + sinVal * (-lumG),lumB + cosVal * (-lumB) + sinVal * (1 - lumB), 0, 0,
                lumR + cosVal * (-lumR) + sinVal * (0.143f),lumG + cosVal * (1 - lumG) + sinVal * (0.140f),lumB + cosVal * (-lumB) + sinVal * (-0.283f), 0, 0,
                lumR + cosVal * (-lumR) + sinVal * (-(1 - lumR)),lumG + cosVal * (-lumG) + sinVal * (lumG),lumB + cosVal * (1 - lumB) + sinVal * (lumB), 0, 0,
                0f, 0f, 0f, 1f, 0f,
                0f, 0f, 0f, 0f, 1f };

                // PostConcat makes the rotation apply after whatever transforms the matrix already
                // holds.
                cm.PostConcat(new Android.Graphics.ColorMatrix(mat));
            }
        }

        public static void adjustSaturation(Android.Graphics.ColorMatrix cm, float value)
        {
            // The amount is clamped to [-100, 100], and 0 means no change.
            value = cleanValue(value, 100);
            if (value == 0)
            {
                return;
            }

            // Positive amounts scale three times faster than negative ones: 50 gives x = 2.5, 100
            // gives x = 4, and -100 gives x = 0, where every row collapses to the luminance
            // weights and the result is grayscale.
            float x = 1 + ((value > 0) ? 3 * value / 100 : value / 100);
            float lumR = 0.3086f;
            float lumG = 0.6094f;
            float lumB = 0.0820f;
            float[] mat = new float[] {
            lumR*(1-x)+x,lumG*(1-x),lumB*(1-x),0,0,
            lumR*(1-x),lumG*(1-x)+x,lumB*(1-x),0,0,
            lumR*(1-x),lumG*(1-x),lumB*(1-x)+x,0,0,
            0,0,0,1,0,
            0,0,0,0,1
            };

            cm.PostConcat(new Android.Graphics.ColorMatrix(mat));

        }

        protected static float cleanValue(float p_val, float p_limit)
        {
            // Clamps the value into [-limit, limit]; with a limit of 180, 250 becomes 180 and -300
            // becomes -180.
            return Math.Min(p_limit, Math.Max(-p_limit, p_val));
        }
    }
}
