// The ad networks table the account sync keeps up to date; the region's ad settings weigh its networks.
public class AdNetworkTable : TableBase {
	public static AdNetworkTable Instance { get; private set; }

	static AdNetworkTable() {
		Instance = new AdNetworkTable();

		Instance.Setup(ServerScripts.Core_GenericScan,
				       EncodeHelper.Md5Hash("adnetworks.cache"),
				       "AdNetworks",
				       "AdNetwork",
				       null);
	}

	public struct AdWeight {
		public AdNetworkType network;
		public int weight;
	}
}
