// Placeholder: the parameters and techniques the game sets; no shader code runs here.
float4x4 WorldViewProjection;
float LightRadius;
texture IntensityTexture;
texture ShadowMap;
float ShadowMapDelta;
texture SourceTexture;
float JfaStepLength;
technique JfaLight_Penumbra { pass P0 { } }
