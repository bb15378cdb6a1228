// Placeholder: the parameters and techniques the game sets; no shader code runs here.
float4x4 WorldViewProjection;
texture ShadowMap;
float DeltaZ;
float ShadowMapDelta;
technique FindBoundary { pass P0 { } }
