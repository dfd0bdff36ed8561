// The gender an ad targets; travels as a number (0 = unknown).
public enum ZendaToGender
{
	Unknown,
	Male,
	Female
}
