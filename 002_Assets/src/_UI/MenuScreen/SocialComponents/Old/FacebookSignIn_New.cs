/*
 * Drives Facebook sign-in and sign-out for an account panel and keeps its buttons, profile
 * picture, name and player ID up to date. SignInFacebook logs in through FacebookConnect2 and then
 * links the result through AccountSync. It then stores the Facebook demographic fields, passes
 * them to ZendaToEngine, refreshes every instance and raises OnSignedIn. SignOut logs out of
 * Facebook and AccountSync, refreshes the panels and resets the demography. The processing flag
 * blocks a second sign-in or sign-out until the callback of the current one clears it, and scene
 * colliders are disabled in the meantime.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

//201601
public class FacebookSignIn_New : MonoBehaviour
{
	/// <summary>
	/// True from the start of a sign-in or sign-out until its callback finishes.
	/// </summary>
	public bool processing {get; private set;}
	public event Action<bool, string> OnSignedIn;
	
	public event Action OnWritePermitted;
	public event Action OnWriteNotPermitted;
	public event Action<bool> OnSignedOut;
	
	public bool signInEnabled = true;
	public bool signOutEnabled = true;
	public bool socialSuggestEnabled = true;

	public bool askBeforeSocialSuggest = true; //201708 not used
	
	
	public GameObject signInFacebook;
	public GameObject signOut;
	public GameObject socialSuggest;

	public Texture defualtProfile;
	public RawImage profileImage;
	public Text name;
	public Text playerId;

	int facebookSignInErrorCount;
	int signOutErrorCount;
	/// <summary>
	/// The pending profile picture download, cleared in its own callback.
	/// </summary>
	FileManagerTransaction profilePic;

	void LoadProfileImage()
	{
		if (FacebookConnect2.IsConnected)
		{
			profilePic = Download.FacebookProfilePicture(AccountPortal.CurrentAccountConnectedFacebookID, true, true, false, (t) =>
			{
				if (!t.HasError)
				{
					Texture2D defaulttexture = t.www_downloadFile.textureNonReadable;//201607
					profileImage.texture = defaulttexture;
				}
				// The transaction is disposed whether the download succeeded or failed.
				t.Dispose();
				profilePic = null;
			});
		}
		else
		{
			// Without a Facebook connection, the default picture replaces any earlier one.
			profileImage.texture = defualtProfile;
		}
	}
	
	void Start()
	{
		UpdateUI();
	}
	
	System.Action<string> show;
	System.Action hide;
	/// <summary>
	/// Optional; without it, ShowStatus and HideStatus do nothing.
	/// </summary>
	public void SetStatusSetter(System.Action<string> show, System.Action hide)
	{
		this.show = show;
		this.hide = hide;
	}
	void ShowStatus(string text)
	{
		if(show != null) show(text);
	}
	void HideStatus()
	{
		if(hide != null) hide();
	}

	public static void TryUpdateAllInstancesUI()
	{
		// Refreshes every instance in the scene so that all panels show the new sign-in state.
		var instances = FindObjectsOfType<FacebookSignIn_New>();
		if(instances != null && instances.Length>0)
			for(var i= 0;i<instances.Length; i++)
				instances[i].UpdateUI();
	}
	
	public void UpdateUI()
	{
		// Update the UI
		if(FacebookConnect2.IsConnected == false)
		{
			if(signInFacebook != null) signInFacebook.SetActive(signInEnabled);	// 타입 구현과 다르게 일단
			if(signOut != null) signOut.SetActive(false);
			if(socialSuggest != null) socialSuggest.SetActive(false);
		}
		else
		{
			if(signInFacebook != null) signInFacebook.SetActive(false);	// 타입 구현과 다르게 일단
			if(signOut != null) signOut.SetActive(signOutEnabled);
			if(socialSuggest != null) socialSuggest.SetActive(false);	// 201708 we don't use socialSuggestEnabled
		}

		if (profileImage != null)
			LoadProfileImage();	// 최초 로딩시 로그인 상태인 경우 이미지를 받아옴 - 로그아웃으로 이미지 제거
		if (name != null)
			name.text = ClientSettings.GetCurrentAccountDisplayName(true);
		if(playerId != null)
			playerId.text = AccountPortal.CurrentAccountID;
	}

	void SignInFacebookError(int errorcode, string errormessage, bool isclient, Action onOk, Action onRetry)
	{
		string title = string.Empty;
		string msg = string.Empty;
		// Error code 0 is reported as 501 with the connection-failed texts, so the title reads
		// [501] followed by the connection-failed string.
		if(errorcode == 0)
		{
			errorcode = 501;
			title = Locale.Strings.connectionFailed;
			msg = Locale.Strings.connectionFailed_msg;
		}else
		{
			title = isclient ? Locale.Strings.clientError : Locale.Strings.serverError;
				msg = Locale.Strings.serverError_FacebookSignIn;
			// The XXXXX placeholder in the message is replaced with the numeric error code.
			msg = msg.Replace("XXXXX", errorcode.ToString());
		}
		msg += "\n" + ClientSettings.SupportMessage;

		// With a retry action, the box offers retry or cancel, and cancel signs out; otherwise a
		// single OK button runs onOk.
		if(onRetry != null)
			MsgBox.RetryCancel(
				"[" + errorcode + "] " + title,
				msg,
				onRetry,
				SignOut,
				false
			);
		else
			MsgBox.OK(
				"[" + errorcode + "] " + title,
				msg,
				onOk,
				false
			);
	}

	public void SignInFacebook()
	{
		SignInFacebook(null);
	}
	public void SignInFacebook(Action<bool> callback)
	{
		// Ignores the call while another sign-in or sign-out is running.
		if(processing) return;
		processing = true;
		
		ShowStatus("Signing in...");	// Signing in..
		// Every collider in the scene stays disabled until RevertCollidersDisablility runs in
		// either callback branch.
		DisableAllColliders();
		MeldaniaAnalyticsTagManager.TrackEventFacebookSignIn(); 

		FacebookConnect2.LogIn((r)=>{
			ActivityView.Hide();
			if(r.success)
			{
				MeldaniaAnalyticsTagManager.TrackEventFacebookSignInSucess(); //사진 업로드 처리가 완료되는 시간으로 변경
			
			ActivityView.Show("Signing in...");
			AccountSync.FacebookLogin(r.id, r, (r2)=>{

				HideStatus();


				UpdateUI();



				processing = false;
				ActivityView.Hide();
				if(OnSignedIn != null) OnSignedIn(r2.ok, r.id);

				// 201605 profile에 표시하기 위해 따로 저장.

				if (!string.IsNullOrEmpty(r.gender))
					AccountPortal.CurrentAccountFacebookGender = r.gender;
				if(!string.IsNullOrEmpty(r.birthday))
					AccountPortal.CurrentAccountFacebookBirthday = r.birthday;
				if(!string.IsNullOrEmpty(r.agerange_min))
					AccountPortal.CurrentAccountFacebookMinAge = r.agerange_min;
				if (!string.IsNullOrEmpty(r.agerange_max))
					AccountPortal.CurrentAccountFacebookMaxAge = r.agerange_max;

				// 광고

				ZendaToGender gender = ZendaToGender.Unknown;

				// Only the exact strings male and female map to a gender; anything else, including
				// an empty string, stays Unknown.
				switch(string.IsNullOrEmpty(AccountPortal.CurrentAccountFacebookGender) ? string.Empty : AccountPortal.CurrentAccountFacebookGender) {
				case "male": gender = ZendaToGender.Male; break;
				case "female": gender = ZendaToGender.Female; break;
				}
				// A missing age bound defaults to 0 before int.Parse runs.
				var minage = string.IsNullOrEmpty(AccountPortal.CurrentAccountFacebookMinAge) ? "0" : AccountPortal.CurrentAccountFacebookMinAge;
				var maxage = string.IsNullOrEmpty(AccountPortal.CurrentAccountFacebookMaxAge) ? "0" : AccountPortal.CurrentAccountFacebookMaxAge;

				ZendaToEngine.SetDemography(gender);
				ZendaToEngine.SetDemography(int.Parse(minage), int.Parse(maxage));

				AccountPortal.UpdateMeldaniaAnalyticsUserInfo();


				Download.DeleteFacebookProfilePictureCache();	// 이 조건(if r2.ok)의 상단에 위치해야 로그아웃 로그인이 정확하게 에러 없이 잘 됩니다.
				VipSprite.UpdateAll();
				TryUpdateAllInstancesUI();
				if (r2.ok)
				{
					// On success, records the bundle version of this Facebook login and raises
					// OnWritePermitted 0.25 seconds later through the coroutine.
					PlayerPrefSettings.SetInt("LatestFacebookLogin_AppBundleVersion", (int)SoftwareVersion.bundleVersionCode, true);
					StartCoroutine(PostSignIn_WriteRequest());	// 201708	// FacebookPlayer -> RequestWritable() 통해 들어옴 
				}
				if(r2.error)
				{
					facebookSignInErrorCount ++;
					// On error, the dialog's retry calls SignInFacebook again and its cancel signs
					// out.
					SignInFacebookError(r2.errorcode, r2.errorMessage, r2.isclienterror,SignOut, SignInFacebook);
				}

				RevertCollidersDisablility();
				LeaderboardControl.PreferredLeaderboard = LeaderboardControl.LeaderboardType.Friends;	// 201808 - 설정을 임시로 코드에서 처리합니다
				if (callback != null)
					callback(r2.ok);
			});
			}
			else
			{
				MeldaniaAnalyticsTagManager.TrackEventFacebookSignInFail();
				HideStatus();
				ActivityView.Hide();
				processing = false;
				
				// 권한 거절이 불러오지 않는 문제가 있어 (오류코드가 14) 타임아웃이 아닌 경우를 체크해서 꺼줌.
				if (r.isTimeOut && r.isInterrupt)
				{
					if (callback != null)
						callback(r.success);
				}
				else
				{
					var msg = r.errorMessage;
					MsgBox.OK(
					Locale.Strings.noFacebookPermission,
					msg,
					delegate { if (callback != null) callback(r.success); }
					);
				}			

				RevertCollidersDisablility();
			}
		});
	}

	IEnumerator PostSignIn_WriteRequest()
	{
		yield return new WaitForSeconds(0.25f);
		if(OnWritePermitted != null) OnWritePermitted();
	}
	
	public void SignOut()
	{
		SignOut(null);	// 별의 경우처럼 실패에 관한 사용처가 없어 callback 기능 넣지 않음
	}
	public void SignOut(Action<bool> onDone)
	{
		// Same re-entry guard as sign-in.
		if(processing) return;
		processing = true;

		ShowStatus("Signing out...");
		ActivityView.Show("");

		#region 페북 관련
		FacebookConnect2.LogOut();
		#endregion

		DisableAllColliders();
		
		// The scene index is captured so that colliders are restored only if the active scene is
		// unchanged when the logout finishes.
		var callingscene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
		AccountSync.Logout((r)=>{
			UpdateUI();
			processing = false;
			ActivityView.Hide();
			HideStatus();
			if(OnSignedOut != null) OnSignedOut(r.ok);

			Download.DeleteFacebookProfilePictureCache();
			VipSprite.UpdateAll();
			TryUpdateAllInstancesUI();
			if(r.error)
			{
				signOutErrorCount ++;
			}


			if(callingscene == UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex)
				RevertCollidersDisablility();

			// Resets the demography to an unknown gender and ages 0 and 0.
			ZendaToEngine.SetDemography(ZendaToGender.Unknown);
			ZendaToEngine.SetDemography(0, 0);

			if(onDone != null) onDone(r.ok);
		});

		MeldaniaAnalyticsTagManager.TrackEventFacebookSignOut();  
		AccountPortal.UpdateMeldaniaAnalyticsUserInfo();
	}
	
	public void EnableSocialFeatures()
	{
		if(OnWritePermitted != null) OnWritePermitted();
	}
	
	List<Collider> disabledColliders = new List<Collider>();
	bool collidersDisabled;
	protected void DisableAllColliders()
	{
		Collider[] colliders = GameObject.FindObjectsOfType<Collider>();
		foreach(Collider c in colliders)
		{
			// Every collider found is recorded so that the revert step can re-enable exactly
			// these.
			disabledColliders.Add(c);
			c.enabled = false;
		}
		collidersDisabled = true;
	}
	protected void RevertCollidersDisablility()
	{
		Collider[] colliders = GameObject.FindObjectsOfType<Collider>();
		foreach(Collider c in colliders)
		{
			// Only recorded colliders that can still be found are re-enabled.
			if(disabledColliders.Contains(c))
			{
				c.enabled = true;
			}
		}
		disabledColliders.Clear();
		collidersDisabled = false;
		
		// Then every collider under this panel is enabled, whether it was recorded or not.
		foreach(Collider c in GetComponentsInChildren<Collider>())
		{
			c.enabled = true;
		}
	}
}
