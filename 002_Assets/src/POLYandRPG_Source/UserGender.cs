// The player's gender as the sign-in service gives it.
public enum UserGender
{
	Unknown,
	Male,
	Female
}
