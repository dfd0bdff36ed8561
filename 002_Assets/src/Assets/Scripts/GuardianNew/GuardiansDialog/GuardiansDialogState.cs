// The states of the guardians dialog; GuardiansDialog shows the GameObject[] field named after the current state.
public enum GuardiansDialogState
{
    Default_Own,
    Default_Purchase,
    Editing,
    SelectEgg,
    SelectGacha
}
