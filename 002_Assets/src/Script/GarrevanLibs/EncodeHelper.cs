/*
 * Gives the hashing, request signing and encryption helpers used for server traffic and cached
 * data. MD5 and SHA-1 produce text hashes, Setup adds a tick-based signature to a form, a
 * repeating-key XOR masks cache strings, and AES encrypts and decrypts whole strings.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;

// Hashes, the cache obfuscation, the request signature and the response decryption shared with the game server.
public static class EncodeHelper {
    const long SecretLeft = 7310451928L;
    const long SecretRight = 5201877364L;
    static readonly byte[] AesKey = Encoding.ASCII.GetBytes("Thapster#Hub$Key-2016/Meldania!!");
    static readonly byte[] AesIV = Encoding.ASCII.GetBytes("Thapster@Hub%IV!");
    static readonly byte[] ObfuscationKey = Encoding.ASCII.GetBytes("tp.cache.k3y");

    /// <summary>
    /// Returns the digest as 32 lowercase hex characters.
    /// </summary>
    public static string Md5Hash(string input) {
        using (MD5 md5 = MD5.Create()) {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    public static string Md5Hash(string input, int length) {
        string hash = Md5Hash(input);
        // For example, length 8 keeps the first 8 hex characters; any length above 32 returns the
        // whole hash.
        return hash.Substring(0, Math.Min(length, hash.Length));
    }

    // Signature of the responses, settings and play codes: the game server computes the same.
    public static string SimpleHash(string input) {
        using (SHA1 sha = SHA1.Create()) {
            // The constant's decimal digits are appended before hashing, and the result is the
            // Base64 form of the 20-byte SHA-1 digest, 28 characters long.
            return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(input + SecretLeft)));
        }
    }

    public static void Get3(out long lhs, out long rhs) {
        lhs = SecretLeft;
        rhs = SecretRight;
    }

    // Signs a request: the ticks and a hash of them with the secret pair, which the game server checks.
    public static void Setup(WWWForm form, string url) {
        // The current UTC ticks are sent in plain text as "st", and "sh" hashes them between the
        // two constants, so the server can rebuild the same value from "st".
        string ticks = DateTime.UtcNow.Ticks.ToString();
        form.AddField("st", ticks);
        form.AddField("sh", SimpleHash(SecretRight + ticks + SecretLeft));
    }

    public static string SimpleEncrypt(string plain) {
        // A null input is encrypted as an empty string.
        return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(plain ?? string.Empty)));
    }

    public static string SimpleDecrypt(string encrypted) {
        return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(encrypted)));
    }

    /// <summary>
    /// Masks the array in place, repeating the key over its length; running it twice restores the
    /// input, so SimpleDecrypt undoes SimpleEncrypt.
    /// </summary>
    static byte[] Xor(byte[] data) {
        for (int i = 0; i < data.Length; i++)
            data[i] ^= ObfuscationKey[i % ObfuscationKey.Length];
        return data;
    }

    public static string AES_encrypt(string plain) {
        using (Aes aes = Aes.Create()) {
            byte[] data = Encoding.UTF8.GetBytes(plain);
            // Aes.Create defaults to CBC mode with PKCS7 padding, so the output is padded to
            // 16-byte blocks before Base64 encoding.
            return Convert.ToBase64String(aes.CreateEncryptor(AesKey, AesIV).TransformFinalBlock(data, 0, data.Length));
        }
    }

    public static string AES_decrypt(string encrypted) {
        using (Aes aes = Aes.Create()) {
            // Surrounding whitespace is trimmed before Base64 decoding.
            byte[] data = Convert.FromBase64String(encrypted.Trim());
            return Encoding.UTF8.GetString(aes.CreateDecryptor(AesKey, AesIV).TransformFinalBlock(data, 0, data.Length));
        }
    }
}
