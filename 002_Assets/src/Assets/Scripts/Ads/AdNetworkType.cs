// The ad networks the game can mediate; the names are read back from the region's AdNetworks setting.
public enum AdNetworkType {
	None,
	ZendaTo
}
