using UnityEngine;
using System.Collections.Generic;

// Certificates that Android's HTTPS client must trust besides the system ones; other platforms use their own store.
public static class AndroidHttpsHelper {
    static readonly List<string> certificates = new List<string>();

    public static void AddCertificate(string pem) {
        if (Application.platform == RuntimePlatform.Android && !certificates.Contains(pem))
            certificates.Add(pem);
    }
}
