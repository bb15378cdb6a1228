// Placeholder: the parameters and techniques the game sets; no shader code runs here.
float4x4 WorldView;
float4x4 Projection;
float4 FogColor;
texture SkyTexture;
technique SkyBox { pass P0 { } }
