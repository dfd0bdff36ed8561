// The longest video an ad request accepts; travels as a number, and requests name none (0 = any).
public enum ZendaToVideoLength
{
	NotSpecified
}
