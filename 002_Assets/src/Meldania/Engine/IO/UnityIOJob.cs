/*
 * Loads one IOInstruction: a cached copy wins; otherwise a download starts at once in the
 * constructor, and on success its bytes are written to the cache path. UnityIO polls Update until
 * it returns true, and that call fires the callback.
 */
using UnityEngine;
using System.Collections.Generic;

// An IOInstruction loaded through WWW: from the cache if the file is there, else downloaded and cached.
public class UnityIOJob : IOJob
{
    WWW www;
    bool fromCache;

    public UnityIOJob(IOInstruction instruction)
    {
        Instruction = instruction;
        // An empty cache path skips the cache check, and the download is then never stored.
        string cachePath = string.IsNullOrEmpty(instruction.relativeCachePath) ? null : MeldaniaCache.GetFullCachePath(instruction.relativeCachePath);
        if (cachePath != null && System.IO.File.Exists(cachePath))
        {
            fromCache = true;
            www = new WWW(MeldaniaCache.GetAbsoluteCacheUri(instruction.relativeCachePath));
        }
        else if (!string.IsNullOrEmpty(instruction.absoluteUri))
        {
            byte[] body = null;
            Dictionary<string, string> headers = new Dictionary<string, string>();
            if (instruction.wwwBody != null)
            {
                WWWForm form = new WWWForm();
                foreach (KeyValuePair<string, string> field in instruction.wwwBody)
                    form.AddField(field.Key, field.Value);
                body = form.data;
                // The form supplies its own headers, e.g. the content type; instruction headers
                // then override same-named ones.
                headers = form.headers;
            }
            if (instruction.wwwHeaders != null)
            {
                foreach (KeyValuePair<string, string> header in instruction.wwwHeaders)
                    headers[header.Key] = header.Value;
            }
            www = new WWW(instruction.absoluteUri, body, headers);
        }
    }

    public override float Progress
    {
        get { return IsDone ? 1f : www != null ? www.progress : 0f; }
    }

    // Called each frame by UnityIO; true once the job has finished.
    internal bool Update()
    {
        if (IsDone)
            return true;
        if (www != null && !www.isDone)
            return false;
        IsDone = true;
        // Success means the request finished without an error text; a null www is always a
        // failure.
        IsDoneSuccess = www != null && string.IsNullOrEmpty(www.error);
        Asset = www;
        // Bytes read back from the cache are not written again.
        if (IsDoneSuccess && !fromCache && !string.IsNullOrEmpty(Instruction.relativeCachePath))
            MeldaniaCache.Cache(Instruction.relativeCachePath, www.bytes);
        // Runs once, because the next Update returns at the IsDone check.
        if (Instruction.callback != null)
            Instruction.callback(this);
        return true;
    }

    public override void Abort()
    {
        if (IsDone)
            return;
        // IsDoneSuccess stays false, so the job reads as a failure; the callback is never called,
        // and UnityIO drops the job on its next Update.
        IsDone = true;
        if (www != null)
            www.Dispose();
    }
}
