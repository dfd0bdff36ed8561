// The kind of ad a creative is; travels as a number (0 = any).
public enum ZendaToCreativeFormat
{
	NotSpecified,
	InterstitialImage,
	InterstitialVideo,
	InterstitialAny,
	NativeImage,
	NativeVideo,
	NativeAny
}
