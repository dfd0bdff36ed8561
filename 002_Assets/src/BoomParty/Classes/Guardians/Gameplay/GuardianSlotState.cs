// The band slot a GuardianRenderer stands in.
public enum GuardianSlotState
{
	None,
	A,
	B,
	C
}
