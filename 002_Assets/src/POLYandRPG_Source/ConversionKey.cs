// A currency, item or power-up that conversions turn into one another; the names are read from server data.
public enum ConversionKey
{
	None,
	ThapPoint,
	ThapCoin,
	TmTicket,
	VIP,
	Chip,
	MaxHP,
	Revive,
	Potion,
	AutoPerfect,
	AutoMarvelous,
	AntiMiss,
	SpeedX0o5,
	SpeedX4o5,
	SpeedX5,
	Mirror,
	Hidden,
	Sudden,
	Egg,
	Gacha,
	Stardust,
	TF,
	Theme
}
