/*
 * Renders an element in greyscale through a pixel shader. The static constructor loads the
 * compiled shader once from an application resource addressed by a pack URI. It then freezes the
 * shader so every instance can share it. Each instance attaches that shared shader and pushes its
 * Input brush to the sampler.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace NEATVisuals.GrayscaleEffect
{
    public class GrayscaleEffect : ShaderEffect
    {
        /// <summary>
        /// Register 0 ties this brush to the shader's first sampler input.
        /// </summary>
        public static readonly DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(GrayscaleEffect), 0);
        private static PixelShader pixelShader;



        static GrayscaleEffect()
        {
            pixelShader = new PixelShader();
            pixelShader.UriSource = Global.MakePackUri("Effects/Bytecode/Greyscale.ps");
            pixelShader.Freeze();
        }

        public GrayscaleEffect()
        {
            this.PixelShader = pixelShader;
            // Sends the current Input value to the shader so the sampler is set from the start.
            this.UpdateShaderValue(InputProperty);
        }

        public Brush Input
        {
            get { return (Brush)this.GetValue(InputProperty); }
            set { this.SetValue(InputProperty, value); }
        }
    }

    public class Global
    {
        public static Uri MakePackUri( string relativeFile )
        {
            string uriString =
                @"pack://application:,,,/NEATVisuals;component/" + // This is an absolute Pack URI in it's canonical form
                Uri.EscapeUriString(relativeFile);

            var toReturn = new Uri(uriString);

            return toReturn;
        }
    }
}
