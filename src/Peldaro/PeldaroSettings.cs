// Own networking layer: PeldaroSettings, the build phase and the master server address ("host:port"), set by the player from its options.
public static class PeldaroSettings
{
	public enum PeldaroPhase
	{
		Local,
		Alpha,
		Production
	}

	public static PeldaroPhase Phase { get; set; }

	public static string MasterServerAddress { get; set; }
}
