// A guardian's place in its evolution tree, as GuardiansTable built it for one table version.
public class GuardianEvolutionNode {
	public string guardianId;
	public GuardianEvolutionNode root;
	public GuardianEvolutionNode parent;
	public GuardianEvolutionNode[] children;
	public string guardiansTableVersion;

	public bool IsOutdated {
		get { return guardiansTableVersion != GuardiansTable.Instance.recordedTableVersion; }
	}

	public Guardian Guardian {
		get { return global::Guardian.Get(guardianId); }
	}
}
