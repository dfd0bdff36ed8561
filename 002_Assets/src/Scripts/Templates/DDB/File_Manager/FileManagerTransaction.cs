/*
 * Drives one file transfer, either a two-step download or a single upload, and is advanced once
 * per frame by Update. For a download, StartLocationRequestWWW posts a request whose response is
 * decrypted into the real file URL, after which Update opens a second request for the file itself;
 * an upload request is assigned from outside through www_uploadFile. Update keeps an idle timer
 * that restarts whenever progress moves, and on timeout or error it retries within small per-stage
 * quotas before trying the next alternative location. The outcome is reported only through IsDone,
 * HasError and errorMessage, which the caller checks before reading results.
 */
using UnityEngine;
using System;
using LitJson;

public class FileManagerTransaction{
	
	/// <summary>
	/// Seconds with no change in progress before a stage counts as idle; at 60 frames per second
	/// that is about 720 frames.
	/// </summary>
	const float idleTimeOut=12f;
	const float retryQuota=1f;
	
	public bool IsDone {
		get ;
		private set ;
	}
	
	public bool HasError {
		get ;
		private set ;
	}
	
	public bool IsStarted {
		get ;
		private set ;
	}
	
	public Action<FileManagerTransaction> callback;
	
	public string locationRequestUrl;
	public WWWForm locationRequestWwwForm;
	public WWW www_downloadLocationRequest;
	public WWW www_downloadFile;
	public WWW www_uploadFile;
	public string uploadFileName;
	public long uploadFileSize;
	public bool isTexture;
	/// <summary>
	/// Last progress value seen, shared by upload and download, so a change in either one restarts
	/// the idle timer.
	/// </summary>
	float lastProgressCheck;
	int retryCount;
	public bool suppressAutoDispose;
	
	public string errorMessage;
	
	public bool isLoadFromCache;
	float countDownTimeOut=idleTimeOut;
	
	int downloadRetryIndex;
	string decodedDownloadUrl;
	/// <summary>
	/// Index of the location to ask for, sent as the alternative query value; only 0 and 1 are
	/// tried, since going past maxalternativeLocation ends the retries.
	/// </summary>
	int alternativeLocation;
	const int maxalternativeLocation=1;
	int locationRequestRetryCount;
	const int locationRequestRetryQuota=1;
	int downloadRequestRetryCount;
	const int downloadRequestRetryQuota=1;
	
	bool autoAppendDirty=true;
	
	/// <summary>
	/// Disposes the pending location request and, if the quota allows, sends a fresh one with a
	/// full idle timer; with a quota of 1 each location gets a first attempt plus one retry.
	/// Returns false once the quota is spent, leaving no location request in flight.
	/// </summary>
	bool RetryLocationRequest(){
		if(www_downloadLocationRequest!=null){
			www_downloadLocationRequest.Dispose();
			www_downloadLocationRequest=null;
		}
		if(locationRequestRetryCount>=locationRequestRetryQuota){
			return false;
		}
		countDownTimeOut=idleTimeOut;
		locationRequestRetryCount++;
		StartLocationRequestWWW();
		return true;
	}
	/// <summary>
	/// Works like RetryLocationRequest for the file download, but once its single retry is spent it
	/// moves on to the next alternative location instead of failing.
	/// </summary>
	bool RetryDownloadRequest(){
		if(www_downloadFile!=null){
			www_downloadFile.Dispose();
			www_downloadFile=null;
		}
		if(downloadRequestRetryCount>=downloadRequestRetryQuota){
			return TryNextAlternativeLocation();
		}
		countDownTimeOut=idleTimeOut;
		downloadRequestRetryCount++;
		StartDownloadRequestWWW();
		return true;
	}
	/// <summary>
	/// Trace: the location 0 download fails twice, alternativeLocation becomes 1 and a new location
	/// request is sent; if the location 1 download also fails twice, it becomes 2, exceeds the
	/// maximum, and the transaction fails.
	/// </summary>
	bool TryNextAlternativeLocation(){
		alternativeLocation++;
		if(alternativeLocation>maxalternativeLocation){
			return false;
		}
		decodedDownloadUrl=null;
		downloadRequestRetryCount=0;
		// Set to -1 because RetryLocationRequest increments it before sending, which leaves the
		// new location at 0 and so with its full retry quota.
		locationRequestRetryCount=-1;
		return RetryLocationRequest();
	}
	void StartDownloadRequestWWW(){
		www_downloadFile=new WWW(decodedDownloadUrl);
	}
	
	/// <summary>
	/// Must run before the first Update, since the download path begins here; the worker calls it
	/// when the transaction takes a slot. With no locationRequestUrl nothing is sent and only
	/// IsStarted changes.
	/// </summary>
	public void StartLocationRequestWWW(){
		IsStarted=true;
		
		if(locationRequestUrl!=null){
			string url=locationRequestUrl;
			//force redirection on response cache problem
			if(autoAppendDirty){
				if(url.Contains("?")){
					// Ticks differ on each call, so every retry uses a URL the cache has not seen.
					url+="&x="+DateTime.Now.Ticks;
				}else{
					url+="?x="+DateTime.Now.Ticks;	
				}
			}
			url+="&alternative="+alternativeLocation;//try alternative location on file not found
			var form=locationRequestWwwForm;
			// Without a caller form an empty one is created, so the request always goes out as a
			// POST with a form body.
			if(form==null){
				form=new WWWForm();
			}
			EncodeHelper.Setup(form,url);
			www_downloadLocationRequest=new WWW(Uri.EscapeUriString(url),form);
		}
	}
	
	/// <summary>
	/// Timeouts are checked before completion, and each branch returns as soon as a retry starts or
	/// the outcome is set, so at most one stage advances per call.
	/// </summary>
	internal void Update(){
		if(www_uploadFile!=null){
		}
		if(www_downloadLocationRequest!=null){
		}
		if(www_downloadFile!=null){ 
		}
		if(www_uploadFile!=null && lastProgressCheck!=www_uploadFile.uploadProgress){
			countDownTimeOut=idleTimeOut;
			lastProgressCheck=www_uploadFile.uploadProgress;
		}
		if(www_downloadFile!=null && lastProgressCheck!=www_downloadFile.progress){
			countDownTimeOut=idleTimeOut;
			lastProgressCheck=www_downloadFile.progress;
		}
		// Frames of 100 ms or longer are not counted, so a long hitch alone does not use up the
		// idle time.
		if(Time.deltaTime < 0.1f) {
			countDownTimeOut -= Time.deltaTime;
		}
		
		// An upload has no retry path, so an idle upload always ends here as a connection timeout.
		if(countDownTimeOut<0f){
			if(www_downloadLocationRequest!=null){
				if(RetryLocationRequest()){
					return;
				}
			}
			if(www_downloadFile!=null){
				if(RetryDownloadRequest()){
					return;
				}
			}
			countDownTimeOut=0f;
			this.HasError=true;
			this.errorMessage="connection timeout";
			IsDone=true;
			return;
		}
		
		if(www_downloadLocationRequest!=null && www_downloadLocationRequest.isDone){
			if(!string.IsNullOrEmpty(www_downloadLocationRequest.error)){
				var error=www_downloadLocationRequest.error;
				if(RetryLocationRequest()){
					return;
				}
				HasError=true;
				errorMessage="download url request error : "+error;
				IsDone=true;
				return;
			}
			// The response text is decrypted into the file URL. The file request starts in the
			// same frame and the location request is released, which moves IsDownloading and
			// GetDownloadProgress on to the download stage.
			decodedDownloadUrl=EncodeHelper.AES_decrypt(www_downloadLocationRequest.text);
			StartDownloadRequestWWW();
			www_downloadLocationRequest.Dispose();
			www_downloadLocationRequest=null;
		}
		if(www_downloadFile!=null && www_downloadFile.isDone){
			var requestError=www_downloadFile.error;
			if(!string.IsNullOrEmpty(www_downloadFile.error)){
				if(RetryDownloadRequest()){
					return;
				}
				HasError=true;
				errorMessage="download error : "+requestError;
			}
			// Unity yields an 8x8 placeholder image when the bytes cannot be decoded as an image,
			// so that size is taken as a failed download; the texture is needed only for this
			// check and is destroyed at once.
			if(!HasError && isTexture){
				var texture=www_downloadFile.textureNonReadable;
				if(texture.width==8 && texture.height==8){
					HasError=true;
					errorMessage="download error : using temp ? texture";
				}
				UnityEngine.Object.Destroy(texture);
			}
			IsDone=true;
			return;
		}
		if(www_uploadFile!=null && www_uploadFile.isDone){
			if(!string.IsNullOrEmpty(www_uploadFile.error)){
				HasError=true;
				errorMessage="upload error : "+www_uploadFile.error;
			}
			IsDone=true;
			
			return;
		}
	}
	
	/// <summary>
	/// True while the location request is pending or the file is below 100 percent; always false
	/// for uploads.
	/// </summary>
	public bool IsDownloading {
		get {
			return www_downloadLocationRequest!=null || (www_downloadFile!=null && www_downloadFile.progress<1f) ;
		}
	}
	
	public string GetUrl(){
		string url=string.Empty;
		if(www_downloadFile!=null){
			url="DOWNLOAD "+www_downloadFile.url;
		}else if(www_uploadFile!=null){
			url="UPLOAD "+www_uploadFile.url;
		}
		return url;
	}

	public string GetDownloadProgress() {
		if(HasError){
			return errorMessage;	
		}
		string status=string.Empty;
		if(www_downloadFile!=null){
			status="downloading "+www_downloadFile.progress.ToString("0%");
		}else if(www_downloadLocationRequest!=null){
			status="retriving download url";	
		}
		return status;
	}
	
	public string GetUploadProgress() {
		if(HasError){
			return errorMessage;	
		}
		string status=string.Empty;
		if(www_uploadFile!=null){
			status="uploading "+www_uploadFile.uploadProgress.ToString("0%");
		}
		return status;
	}
	
	/// <summary>
	/// Parses the upload response as JSON and expects the version id under s3.header, so call it
	/// only after a successful upload.
	/// </summary>
	public string GetUploadedFileVersion(){
		var result=www_uploadFile.text;
		var json=JsonMapper.ToObject(result);
		return json["s3"]["header"]["x-amz-version-id"].ToString();
	}
	
	public string GetUploadedFileTime(){
		var result=www_uploadFile.text;
		var json=JsonMapper.ToObject(result);
		return json["s3"]["header"]["date"].ToString();
	}
	
	/// <summary>
	/// Has no effect on a finished transaction; otherwise it marks the transaction done with an
	/// error, so the worker runs the callback and removes it.
	/// </summary>
	public void Abort(){
		if(IsDone)
			return;
		this.HasError=true;
		this.errorMessage="Aborted";
		this.IsDone=true;
	}
	
	public bool IsDisposed {
		get ;
		private set ;
	}
	
	/// <summary>
	/// Drops the request references and the callback; the worker skips this when
	/// suppressAutoDispose is set, which leaves the results readable after the callback.
	/// </summary>
	public void Dispose(){
		if(www_downloadLocationRequest!=null){
			www_downloadLocationRequest=null;
		}
		if(www_downloadFile!=null){
			www_downloadFile=null;
		}
		if(www_uploadFile!=null){
			www_uploadFile=null;
		}
		this.callback=null;
		IsDisposed=true;
	}
}
