/*
 * Only holds icon sprite and amount label references, with no behavior.
 */
using UnityEngine;

public class ProductSkinAbilityControl : MonoBehaviour
{
    public UISprite icon;
    public UILabel amount;


}
