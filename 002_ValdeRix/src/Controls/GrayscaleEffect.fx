// Pixel shader of GrayscaleEffect (ps_2_0). The factor lerps between the grey value of the pixel
// (factor 0) and its own colour (factor 1).
//
// GrayscaleEffect.ps holds this shader compiled, token by token, from the assembly below:
//
//   ps_2_0
//   def c1, 0.3, 0.59, 0.11, 0
//   dcl t0.xy
//   dcl_2d s0
//   texld r0, t0, s0
//   dp3 r1.w, r0, c1
//   lrp r2.xyz, c0.x, r0, r1.w
//   mov r2.w, r0.w
//   mov oC0, r2

sampler2D implicitInput : register(s0);
float factor : register(c0);

float4 main(float2 uv : TEXCOORD) : COLOR
{
    float4 color = tex2D(implicitInput, uv);
    float gray = dot(color.rgb, float3(0.3, 0.59, 0.11));
    float4 result;
    result.rgb = lerp(gray.xxx, color.rgb, factor);
    result.a = color.a;
    return result;
}
