/*
 * A WPF ShaderEffect that feeds the element it is applied to into a pixel shader as sampler
 * register 0. DesaturationFactor is passed to shader constant register 0, and the shader mixes the
 * element's colours with grey by that amount.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ValdeRix.Controls
{
    /// <summary>
    /// Shows an element in grey tones: DesaturationFactor 0 gives grey, 1 the element's own
    /// colours. The pixel shader is Controls/GrayscaleEffect.ps, compiled from GrayscaleEffect.fx.
    /// </summary>
    public class GrayscaleEffect : ShaderEffect
    {
        /// <summary>
        /// A single PixelShader, loaded once from the pack URI, is shared by every instance instead
        /// of being loaded for each effect.
        /// </summary>
        private static readonly PixelShader m_Shader = new PixelShader()
        {
            UriSource = new Uri("pack://application:,,,/ValdeRix;component/Controls/GrayscaleEffect.ps")
        };

        public static readonly DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(GrayscaleEffect), 0);

        public static readonly DependencyProperty DesaturationFactorProperty =
            DependencyProperty.Register("DesaturationFactor", typeof(double), typeof(GrayscaleEffect),
                new UIPropertyMetadata(0.0, PixelShaderConstantCallback(0)));

        public GrayscaleEffect()
        {
            PixelShader = m_Shader;
            // These calls push the current values, including the 0.0 default of
            // DesaturationFactor, to the shader. Without them the shader would not see a
            // property's value until that property is first changed.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(DesaturationFactorProperty);
        }

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public double DesaturationFactor
        {
            get { return (double)GetValue(DesaturationFactorProperty); }
            set { SetValue(DesaturationFactorProperty, value); }
        }
    }
}
