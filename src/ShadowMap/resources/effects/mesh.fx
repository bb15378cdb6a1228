// Placeholder: the parameters and techniques the game sets; no shader code runs here.
float4x4 World;
float4x4 View;
float4x4 Projection;
float4 LightPos;
float4 AmbientLight;
float4 FogColor;
float FogDensity;
float NearPlane;
float PlaneDivFactor;
texture ShadowMap;
texture PenumbraMap;
texture IntensityMap;
texture BasicTexture;
texture DetailTexture;
float DepthFactor;
float DepthConstant;
float4x4 Trapezoidal;
float4x4 LightWorldView;
float4x4 LightProjection;
technique DepthMap { pass P0 { } }
technique TrapezoidalShadowMap { pass P0 { } }
technique JfaLightSoftShadow { pass P0 { } }
