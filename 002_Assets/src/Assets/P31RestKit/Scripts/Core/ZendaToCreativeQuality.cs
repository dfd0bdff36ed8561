// The file quality of a creative; travels as a number, and requests name none (0 = any).
public enum ZendaToCreativeQuality
{
	NotSpecified
}
