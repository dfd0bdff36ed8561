// The kind of device an ad targets, from the screen size; travels as a number (0 = unknown).
public enum ZendaToDeviceCategory
{
	Unknown,
	Phone,
	Tablet
}
