using UnityEngine;

// A song's price in ThapPoint: to buy it, or to play it once (arcade), discounted where the song is.
public class TP : MonoBehaviour
{
	public UILabel label;
	public GameObject discountRoot;
	public UILabel discountedFrom;

	public void SetPurchase(bool isThapsterMode, string productId)
	{
		Set(ProductsTable.Instance.GetPurchaseThapPoint(productId), ProductsTable.Instance.GetPurchaseThapPointDiscountedFrom(productId));
	}

	public void SetArcade(bool isThapsterMode, string productId)
	{
		Set(ProductsTable.Instance.GetDiscountedArcadeThapPoint(productId), ProductsTable.Instance.GetBaseArcadeThapPoint(productId));
	}

	void Set(int price, int before)
	{
		label.text = price.ToString("n0");
		discountRoot.SetActive(before > price);
		discountedFrom.text = before.ToString("n0");
	}
}
