/*
 * A static constructor creates the single Instance and sets it up with the generic query script, a
 * hashed cache name, the table name, and its hash and range keys. Every lookup goes through
 * ddbTable by the current account id and the guardian instance id. Each getter returns null or 0
 * when the item is missing.
 */
using System.Collections.Generic;

// The guardians the account owns: one item per guardian instance (GuardianId, Exp, Level, HostingThemeId, LastUpdated).
public class AccountGuardiansTable : TableBase {

	static AccountGuardiansTable() {
		Instance = new AccountGuardiansTable();
		Instance.Setup(
			ServerScripts.Core_GenericQuery,
			EncodeHelper.Md5Hash("accountguardians.cache"),
			"AccountGuardians",
			"AccountId",
			"GuardianInstanceId");
	}

	public static AccountGuardiansTable Instance { get; private set; }

	public DdbItem GetGuardianInstance(string guardianInstanceId) {
		return ddbTable.GetItem(AccountPortal.CurrentAccountID, guardianInstanceId);
	}

	public string GetGuardianId(string guardianInstanceId) {
		var item = GetGuardianInstance(guardianInstanceId);
		return item == null ? null : item.GetAttribute("GuardianId");
	}

	public string GetGuardianInstanceHostingThemeId(string guardianInstanceId) {
		var item = GetGuardianInstance(guardianInstanceId);
		return item == null ? null : item.GetAttribute("HostingThemeId");
	}

	public int GetGuardianInstanceExp(string guardianInstanceId) {
		var item = GetGuardianInstance(guardianInstanceId);
		// An item without an Exp attribute reads as 0, the same as a missing item.
		return item == null ? 0 : item.GetAttributeInt("Exp", 0);
	}

	public int GetGuardianInstanceLevel(string guardianInstanceId) {
		var item = GetGuardianInstance(guardianInstanceId);
		// A missing item gives 0, but an item without a Level attribute gives 1.
		return item == null ? 0 : item.GetAttributeInt("Level", 1);
	}

	public int GetGuardianInstanceLastUpdated(string guardianInstanceId) {
		var item = GetGuardianInstance(guardianInstanceId);
		return item == null ? 0 : item.GetAttributeInt("LastUpdated", 0);
	}

	/// <summary>
	/// Scans all items of ddbTable and builds a GuardianInstance from the range key of each item
	/// whose HostingThemeId matches.
	/// </summary>
	public GuardianInstance[] GetAllGuardianInstancesUnderHostingThemeId(string themeProductId) {
		var result = new List<GuardianInstance>();
		foreach (var item in ddbTable.Items) {
			if (item.GetAttribute("HostingThemeId") == themeProductId) {
				result.Add(GuardianInstance.Get(item.GetRangeKey()));
			}
		}
		return result.ToArray();
	}
}
