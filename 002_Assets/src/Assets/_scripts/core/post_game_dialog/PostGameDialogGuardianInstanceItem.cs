/*
 * One guardian slot in the results row. It looks up the guardian and shows its name, a rendered
 * avatar and an exp bar that animates from old to new exp after 1.6s. State tells whether the slot
 * shows a guardian; HasExpAnimation and the grid rely on it.
 */
using UnityEngine;

public class PostGameDialogGuardianInstanceItem : MonoBehaviour
{
    public UILabel nameLabel;
    public PostGameDialogExpBar expBar;
    public GameObject rootAvatar;
    public PostGameDialogGuardianInstanceItemState State { get; private set; }

    private GuardianRenderer gRender;
    private PostGameDialogResultMetaGuardianInstance guardianInstanceMeta;

    private void Awake()
    {
        SetEmpty();
    }

    public void SetEmpty()
    {
        State = PostGameDialogGuardianInstanceItemState.Empty;

        nameLabel.gameObject.SetActive(false);
        expBar.gameObject.SetActive(false);
        rootAvatar.SetActive(false);
    }

    public void SetResultMeta(PostGameDialogResultMetaGuardianInstance guardianInstanceMeta, bool receivedFromEggHatch = false)
    {
        this.guardianInstanceMeta = guardianInstanceMeta;
        // Falls back to the account's guardian table when the result gives only an instance id; if
        // no id is found the slot is emptied.
        var guardianId = guardianInstanceMeta.guardianId ?? AccountGuardiansTable.Instance.GetGuardianId(guardianInstanceMeta.guardianInstanceId);

        if (string.IsNullOrEmpty(guardianId))
        {
            SetEmpty();
            return;
        }

        State = PostGameDialogGuardianInstanceItemState.Guardian;

        nameLabel.gameObject.SetActive(true);
        nameLabel.text = GuardiansTable.Instance.GetGuardianName(guardianId) ?? string.Empty;

        if (receivedFromEggHatch)
        {
            expBar.gameObject.SetActive(false);
            // This path ends in SetEmpty, so the slot is hidden and State reads Empty.
            SetEmpty();
            return;
        }
        else
        {
            expBar.gameObject.SetActive(true);
            // Exp curve with a fixed span per level. Example: with 50 exp per level, exp 120 gives
            // level 3, which starts at 100, so the bar shows 40%. A span of 0 makes every exp
            // amount level 1.
            expBar.Setup(guardianInstanceMeta.guardianOldExp, guardianInstanceMeta.guardianNewExp, (exp) => {
                var expPerLevel = GuardiansTable.Instance.GetGuardianExpPerLevel(guardianId);
                return expPerLevel > 0 ? 1 + exp / expPerLevel : 1;
            }, (level) => {
                if (level <= 0) {
                    return 0;
                }
                return GuardiansTable.Instance.GetGuardianExpPerLevel(guardianId);
            }, (level) => {
                if (level <= 0) {
                    return 0;
                }
                return GuardiansTable.Instance.GetGuardianExpPerLevel(guardianId) * (level - 1);
            }, GuardiansTable.Instance.GetGuardianMaxLevel(guardianId), "Lv 0 ", "0%", "Max");

            Invoke("PlayAnimation", 1.6f);
        }

        // The renderer is added once and reused when the slot is set again.
        if (gRender == null) {
            gRender = rootAvatar.AddComponent<GuardianRenderer> ();
        }
        gRender.layerName = "Water";
        gRender.SetGuardianId (guardianId);
        rootAvatar.SetActive(true);
    }

    private void PlayAnimation()
    {
        expBar.PlayAnimation(1.2f);
    }

    public bool HasExpAnimation
    {
        get {
            if (State == PostGameDialogGuardianInstanceItemState.Guardian) {
                // Only a filled slot can animate; an empty slot has no meta to compare.
                return guardianInstanceMeta.guardianOldExp != guardianInstanceMeta.guardianNewExp;
            } else {
                return false;
            }
        }
    }
}
