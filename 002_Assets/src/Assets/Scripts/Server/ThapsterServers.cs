// The server set named by ThapsterConfig: its id (which also keys the local caches), file buckets and database kind.
public class ThapsterServers
{
	/// <summary>
	/// Holds the bucket name for each kind of file; every name is filled in by Active from the
	/// configured server id.
	/// </summary>
	public class FileServerSet
	{
		public string s3bucket_sequence;
		public string s3bucket_graphic;
		public string s3bucket_audio;
		public string s3bucket_level;
	}

	public class DatabaseSet
	{
		public bool isLegacyData;
	}

	/// <summary>
	/// Built on the first read of Active and kept for the rest of the run, so ThapsterConfig is
	/// read only once for it.
	/// </summary>
	static ThapsterServers active;

	public string id;
	public FileServerSet FileServer;
	public DatabaseSet Database;

	public static ThapsterServers Active
	{
		get
		{
			if (active == null)
			{
				ThapsterConfig config = ThapsterConfig.Instance;
				// Each bucket is this prefix plus its kind: a serverId of "dev" gives
				// "thapster-dev-sequence", "thapster-dev-graphic", "thapster-dev-audio" and
				// "thapster-dev-level".
				string prefix = "thapster-" + config.serverId + "-";
				active = new ThapsterServers();
				active.id = config.serverId;
				active.FileServer = new FileServerSet();
				active.FileServer.s3bucket_sequence = prefix + "sequence";
				active.FileServer.s3bucket_graphic = prefix + "graphic";
				active.FileServer.s3bucket_audio = prefix + "audio";
				active.FileServer.s3bucket_level = prefix + "level";
				active.Database = new DatabaseSet();
				active.Database.isLegacyData = config.isLegacyDatabaseData;
			}
			return active;
		}
	}
}
