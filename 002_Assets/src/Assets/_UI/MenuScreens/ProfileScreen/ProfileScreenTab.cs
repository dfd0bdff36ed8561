// The tabs of the profile screen.
public enum ProfileScreenTab
{
	Account,
	Songs,
	Friends,
	Help
}
