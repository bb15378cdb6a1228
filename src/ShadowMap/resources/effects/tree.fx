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
texture BasicTexture;
float4x4 Trapezoidal;
float4x4 LightWorldView;
float4x4 LightProjection;
technique TreeDepth { pass P0 { } }
technique TreeScene { pass P0 { } }
