/*
 * End-of-trial dialog. Start fills in the song, artist, icon and a localized message, and picks
 * the ThapsterMode ticket price or the ThapPoint discounted price by mode. BuyCall runs the client
 * purchase; on success it closes the dialog and starts purchased play. TicketCall opens the shop,
 * and Close destroys the dialog and fades for 2 seconds into the ad screen scene.
 */
using UnityEngine;
using Debug=UnityEngine.Debug;
using UnityEngine.SceneManagement;

public class TrialEndDialog : MonoBehaviour
{
	public UILabel songName;
	public UILabel artistName;
	public CurrencyWidget currencyWidget;
	public PriceWidget2 priceWidget;
	public ProductIcon icon;
	public UILabel customMessage;

	public GameObject buySongStandard;
	public GameObject buySongThapster;

	private void SendAnalytic(string action)
	{
	}

	void Start()
	{
		var title = ProductsTable.Instance.GetDisplayName(TheGame.LevelId);
		this.songName.text	= title;
		this.artistName.text	= "[66FF99]" + ProductsTable.Instance.GetArtistName(TheGame.LevelId);

		// The mode decides which buy panel is shown and which currency the balance and price
		// widgets use.
		if(TheGame.IsThapsterMode.Value)
		{
			this.buySongStandard.SetActive(false);
			this.buySongThapster.SetActive(true);

			this.currencyWidget.Set(ConversionKey.TmTicket, null);
			this.priceWidget.Setup(ConversionKey.TmTicket, null, ProductsTable.Instance.GetThapsterModeTicket(TheGame.LevelId));
		}
		else
		{
			this.buySongStandard.SetActive(true);
			this.buySongThapster.SetActive(false);

			this.currencyWidget.Set(ConversionKey.ThapPoint, null);
			this.priceWidget.Setup(ConversionKey.ThapPoint, null, ProductsTable.Instance.GetDiscountedPurchaseThapPoint(TheGame.LevelId));
		}

		this.icon.Set(TheGame.LevelId);

		// A missing localized value leaves the message empty instead of null.
		customMessage.text = GameVarsTable.Instance.GetLocalizedValue("TrialDialogCustomMessage") ?? string.Empty;

		this.SendAnalytic("Show");
	}

	private void CloseCall()
	{
		SendAnalytic("CloseClick");

		Close();
	}

	private void BuyCall()
	{
		SendAnalytic("BuyClick");

 

		// Only the success callback is given; the other callbacks are passed as null.
		ProductPurchase.DoClientBuy(TheGame.LevelId, null, null, 
		delegate()
		{
			SendAnalytic("BuySuccess");
			Close();
			PlayRequest.StartGame_PurchasedPlay(TheGame.LevelId, null);
		}, 
		null, null, SongPurchaseLocation.TrialEndDialog);
	
	}

	private void TicketCall()
	{
		SendAnalytic("TicketClick");

		EasyShopDialog.Show(EasyShopType.ThapPoint_TmTicket, null);
	}

	private void Close()
	{
		// Unity defers Destroy to the end of the frame, so the fade below is still started.
		Destroy(gameObject);

		ScreenFader.FadeIn(2.0f, delegate()
		{
			SceneManager.LoadScene(typeof(AdAfterEndGameScreen).Name);
		});
	}
}
