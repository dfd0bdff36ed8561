/*
 * DatabaseHubWorker calls Start once, then Update each frame until IsDone. On a network error or
 * stall, Update resends the request once; otherwise it decrypts the body into resultDecrypted.
 * Every outcome goes through Finish, which sets HasError, errorMessage and IsDone together.
 * Dispose only drops the callbacks and flags the object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// One call of a server script: a signed POST whose answer arrives AES-encrypted (see FileManagerTransaction).
public class DatabaseHubTransaction
{
	const float idleTimeOut = 12f;
	const int retryQuota = 1;

	public bool IsDone { get; private set; }
	public bool HasError { get; private set; }
	public bool IsStarted { get; private set; }
	public bool IsDisposed { get; private set; }

	public Action<DatabaseHubTransaction> callback;
	public bool waitForTableSync;
	public Action waitForTableSyncCallback;
	public object Tag;

	public string url;
	public WWW www;
	public string errorMessage;
	public string resultDecrypted;

	Dictionary<string, string> postFields;
	bool autoAppendDirty;
	float countDownTimeOut = idleTimeOut;
	float lastProgressCheck;
	int retryCount;

	public DatabaseHubTransaction(string url) : this(url, false, null)
	{
	}

	public DatabaseHubTransaction(string url, bool autoAppendDirty) : this(url, autoAppendDirty, null)
	{
	}

	public DatabaseHubTransaction(string url, bool autoAppendDirty, Dictionary<string, string> postFields)
	{
		this.url = url;
		this.autoAppendDirty = autoAppendDirty;
		this.postFields = postFields;
	}

	internal void Start()
	{
		IsStarted = true;
		string requestUrl = url;
		//force redirection on response cache problem
		if (autoAppendDirty)
			requestUrl += (requestUrl.Contains("?") ? "&x=" : "?x=") + DateTime.Now.Ticks;
		WWWForm form = new WWWForm();
		if (postFields != null)
		{
			foreach (KeyValuePair<string, string> field in postFields)
				form.AddField(field.Key, field.Value);
		}
		EncodeHelper.Setup(form, requestUrl);
		www = new WWW(new Uri(requestUrl).AbsoluteUri, form);
	}

	internal void Update()
	{
		if (IsDone || www == null)
			return;
		if (lastProgressCheck != www.progress)
		{
			countDownTimeOut = idleTimeOut;
			lastProgressCheck = www.progress;
		}
		// Frames longer than 0.1 s don't count toward the 12-second idle budget, so one long frame
		// can't time a request out.
		if (Time.deltaTime < 0.1f)
			countDownTimeOut -= Time.deltaTime;
		if (!www.isDone && countDownTimeOut >= 0f)
			return;
		string error = www.isDone ? www.error : "connection timeout";
		if (!string.IsNullOrEmpty(error))
		{
			// With a quota of 1, a failing request is sent twice in all before the error is
			// reported. The resend rebuilds the form and, with autoAppendDirty, gets a fresh
			// cache-busting value.
			if (retryCount < retryQuota)
			{
				retryCount++;
				countDownTimeOut = idleTimeOut;
				www.Dispose();
				Start();
				return;
			}
			Finish(error);
			return;
		}
		// A reply that fails to decrypt ends as an error rather than throwing into the worker's
		// loop.
		try
		{
			resultDecrypted = EncodeHelper.AES_decrypt(www.text);
			Finish(null);
		}
		catch (Exception e)
		{
			Finish("decryption failed : " + e.Message);
		}
	}

	void Finish(string error)
	{
		HasError = error != null;
		errorMessage = error;
		IsDone = true;
	}

	public void Abort()
	{
		if (IsDone)
			return;
		if (www != null)
			www.Dispose();
		Finish("Aborted");
	}

	public void Dispose()
	{
		callback = null;
		waitForTableSyncCallback = null;
		IsDisposed = true;
	}
}
