// Placeholder: the parameters and techniques the game sets; no shader code runs here.
texture ScreenTexture;
int Channel;
float DivFactor;
float Alpha;
technique ScreenMap { pass P0 { } }
