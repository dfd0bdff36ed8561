/*
 * Builds the post-game dialog's numbers from one score-submit answer: the play record's rank
 * decides failure, typed response fields give the player and egg exp, and the raw "guardians" list
 * is walked entry by entry. Each old exp is the new total minus the reported gain, so a missing
 * gain leaves old and new equal.
 */
using System.Collections.Generic;
using System.Linq;

// What a finished song brought, for the post-game dialog: player exp, the incubating egg, the band's exp.
// Read from the score submit answer: expTotal/expGain, isHatching, eggJustHatched, hatchedGuardianInstanceId,
// hatchingEggType, eggExp, eggExpGain, and "guardians": [{ "ddbItem": {"Item": AccountGuardians item}, "expGain": n }].
public class PostGameDialogResultMeta
{
    public bool isFail;
    public PostGameDialogResultMetaPlayer player;
    public PostGameDialogResultMetaEgg egg;
    public PostGameDialogResultMetaGuardianInstance[] guardianInstances;

    public static PostGameDialogResultMeta Parse(ScoreSubmitResponse scoreSubmitResponse, HitEval hitEval)
    {
        var meta = new PostGameDialogResultMeta();
        // The rank is taken under the rules of the mode now being played, and only rank F counts
        // as a failure.
        meta.isFail = hitEval.record.GetRank(TheGame.IsThapsterMode) == HitEval.Rank.F;

        meta.player.playerNewExp = scoreSubmitResponse.expTotal ?? 0;
        // For example, expTotal 1200 and expGain 150 give 1050 → 1200; a null total counts as 0.
        meta.player.playerOldExp = meta.player.playerNewExp - (scoreSubmitResponse.expGain ?? 0);

        var data = scoreSubmitResponse.parsedJSON;
        meta.egg.isHatching = data.isHatching;
        // The id is kept only when the egg hatched on this submit; otherwise it stays null.
        meta.egg.hatchedGuardianInstanceId = data.eggJustHatched ? data.hatchedGuardianInstanceId : null;
        meta.egg.hatchingEggType = scoreSubmitResponse.ParseIntResult("hatchingEggType", 0);
        meta.egg.eggNewExp = scoreSubmitResponse.ParseIntResult("eggExp", 0);
        // For example, eggExp 120 and eggExpGain 20 give an egg bar moving from 100 to 120.
        meta.egg.eggOldExp = meta.egg.eggNewExp - scoreSubmitResponse.ParseIntResult("eggExpGain", 0);
        // An egg type with no incubation requirement yields a hatch target of 0.
        meta.egg.hatchExp = GuardianEgg.Get(meta.egg.hatchingEggType).IncubationExpRequirement ?? 0;

        var guardians = new List<PostGameDialogResultMetaGuardianInstance>();
        // With no "guardians" key, or a value that is not a list, guardianInstances ends up as an
        // empty array, never null.
        var list = scoreSubmitResponse.json.ContainsKey("guardians") ? scoreSubmitResponse.json["guardians"] as List<object> : null;
        if (list != null)
        {
            foreach (Dictionary<string, object> entry in list)
            {
                var item = ((Dictionary<string, object>)entry["ddbItem"])["Item"] as Dictionary<string, object>;
                var guardian = new PostGameDialogResultMetaGuardianInstance();
                guardian.guardianInstanceId = DdbValue(item, "GuardianInstanceId");
                guardian.guardianId = DdbValue(item, "GuardianId");
                int.TryParse(DdbValue(item, "Exp"), out guardian.guardianNewExp);
                // Exp comes as a DynamoDB number string, and an unparsable one leaves 0; expGain
                // is unboxed as a long first. For example, Exp "350" with expGain 50 gives 300 →
                // 350.
                guardian.guardianOldExp = guardian.guardianNewExp - (entry.ContainsKey("expGain") ? (int)(long)entry["expGain"] : 0);
                guardians.Add(guardian);
            }
        }
        meta.guardianInstances = guardians.ToArray();
        return meta;
    }

    // The value of a DynamoDB-shaped attribute ({"S": "v"} / {"N": "5"}).
    static string DdbValue(Dictionary<string, object> item, string attribute)
    {
        object value;
        // Returns the single inner value as text, e.g. {"N": "5"} gives "5"; a null item, a
        // missing attribute or a non-dictionary value gives null.
        if (item == null || !item.TryGetValue(attribute, out value) || !(value is Dictionary<string, object> dictionary))
        {
            return null;
        }
        return dictionary.Values.First().ToString();
    }
}
