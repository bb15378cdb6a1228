// Placeholder: the parameters and techniques the game sets; no shader code runs here.
float4x4 World;
float4x4 View;
float4x4 Projection;
float4x4 Trapezoidal;
float4 LightPos;
float4 FogColor;
float FogDensity;
float NearPlane;
float PlaneDivFactor;
texture BasicTexture;
float4x4 LightWorldViewProjection;
texture ShadowMap;
texture PenumbraMap;
texture IntensityMap;
bool RenderSoftShadow;
bool RenderDepth;
technique Skin { pass P0 { } }
