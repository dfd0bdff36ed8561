// The operating system an ad targets; travels as a number (0 = unknown).
public enum ZendaToOperatingSystem
{
	Unknown,
	iOS,
	Android
}
