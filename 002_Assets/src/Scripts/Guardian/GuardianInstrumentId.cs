// The instrument a guardian plays (GuardiansTable "InstrumentId"); an egg's type is the instrument it hatches.
// None is no instrument in particular: any guardian.
public enum GuardianInstrumentId {
	None,
	Guitar,
	Bass,
	Drum,
	Keyboard,
	Vocal
}
