/*
 * Pins HTTPS connections to SHA-256 hashes of server public keys (SPKI). A trust API, itself
 * pinned by a built-in hash, returns a JSON document listing the allowed hashes for
 * ExpectedPinHostname. SpkiPinValidator checks that document, and SpkiPinCache keeps the resulting
 * pins for one hour per host. Callers run PreparePinnedHttps, or EnsureValidPins followed by
 * BeginPinnedRequest, which fills the cache when needed and installs ValidateServerCertificate as
 * the process-wide ServicePointManager callback. That callback hashes each server's leaf
 * SubjectPublicKeyInfo through a minimal DER walk. It accepts the trust API host only on the
 * built-in hash and every other host only on the cached pins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Sync
{
    /// <summary>
    /// Process-wide store of pin sets, guarded by a lock and keyed by lower-cased host name. Each
    /// entry expires CacheDuration after it is stored.
    /// </summary>
    internal sealed class SpkiPinCache
    {
        internal static readonly SpkiPinCache Shared = new SpkiPinCache();
        // Trust info lifetime before re-contacting the trust API.
        private static readonly TimeSpan CacheDuration = TimeSpan.FromHours(1);
        /// <summary>
        /// Clock used for expiry checks. It is an internal static delegate, so a different time
        /// source can be swapped in.
        /// </summary>
        internal static Func<DateTime> UtcNowProvider = () => DateTime.UtcNow;

        private readonly object _lock = new object();
        /// <summary>
        /// Keys are stored in lower case, and the comparer also ignores case.
        /// </summary>
        private readonly Dictionary<string, CacheEntry> _cachedPins =
            new Dictionary<string, CacheEntry>(StringComparer.OrdinalIgnoreCase);

        private SpkiPinCache() { }

        /// <summary>
        /// Returns null for a blank host, an unknown host or an expired entry. An expired entry is
        /// removed during this read; no timer removes it. Example: pins stored at time T are
        /// returned until just before T plus one hour and dropped from then on.
        /// </summary>
        internal SpkiPins GetPins(string hostname)
        {
            if (string.IsNullOrWhiteSpace(hostname))
                return null;
            lock (_lock)
            {
                string key = hostname.Trim().ToLowerInvariant();
                CacheEntry entry;
                if (!_cachedPins.TryGetValue(key, out entry))
                    return null;
                // Because the test is >=, an entry counts as stale at exactly its expiry instant.
                if (UtcNowProvider() >= entry.ExpiryUtc)
                {
                    _cachedPins.Remove(key);
                    return null;
                }
                return entry.Pins;
            }
        }

        /// <summary>
        /// Ignores null or hash-less sets, so an empty result never overwrites pins already stored.
        /// Otherwise it replaces any entry for the same host and restarts that entry's one-hour
        /// lifetime.
        /// </summary>
        internal void SetPins(SpkiPins pins)
        {
            if (pins == null || pins.Hashes == null || pins.Hashes.Count == 0)
                return;
            lock (_lock)
            {
                _cachedPins[pins.Hostname.ToLowerInvariant()] = new CacheEntry
                {
                    Pins = pins,
                    ExpiryUtc = UtcNowProvider().Add(CacheDuration)
                };
            }
        }

        /// <summary>
        /// Drops the entry for one host; a blank host name does nothing.
        /// </summary>
        internal void ClearPins(string hostname)
        {
            if (string.IsNullOrWhiteSpace(hostname))
                return;
            lock (_lock)
            {
                _cachedPins.Remove(hostname.Trim().ToLowerInvariant());
            }
        }

        internal void ClearAllPins()
        {
            lock (_lock)
            {
                _cachedPins.Clear();
            }
        }

        /// <summary>
        /// Pin set for one host, with properties assigned only in the constructor. A null host
        /// becomes an empty string and a null set becomes an empty set, so neither property is ever
        /// null.
        /// </summary>
        internal sealed class SpkiPins
        {
            internal string Hostname { get; private set; }
            internal HashSet<string> Hashes { get; private set; }

            internal SpkiPins(string hostname, HashSet<string> hashes)
            {
                Hostname = hostname ?? string.Empty;
                // Ordinal comparison means hashes match only when identical character for
                // character, which is how every lookup in this file compares them.
                Hashes = hashes ?? new HashSet<string>(StringComparer.Ordinal);
            }
        }

        private sealed class CacheEntry
        {
            internal SpkiPins Pins;
            internal DateTime ExpiryUtc;
        }
    }

    /// <summary>
    /// Checks trust documents and computes a certificate's pin string in the same Base64 SHA-256
    /// form the document uses.
    /// </summary>
    internal static class SpkiPinValidator
    {
        private const int MaxPinCount = 16;

        /// <summary>
        /// Any rejection throws InvalidOperationException, so callers receive either a fully
        /// checked pin set or an exception. The checks run in order: non-empty input, parseable
        /// JSON, version above zero, host equal to expectedHostname after trimming and
        /// lower-casing, 1 to MaxPinCount entries, and each entry a canonical Base64 SHA-256.
        /// Duplicates collapse in the set, so three entries with one repeated give two pins.
        /// </summary>
        internal static SpkiPinCache.SpkiPins ValidateTrustDocument(byte[] jsonBytes, string expectedHostname)
        {
            if (jsonBytes == null || jsonBytes.Length == 0)
                throw new InvalidOperationException("Trust document is empty.");

            TrustDocument doc;
            using (MemoryStream stream = new MemoryStream(jsonBytes))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(TrustDocument));
                // If the result is not a TrustDocument, as yields null, and the check just below
                // rejects it.
                doc = serializer.ReadObject(stream) as TrustDocument;
            }

            if (doc == null)
                throw new InvalidOperationException("Unable to parse trust document.");

            string expectedHost = (expectedHostname ?? string.Empty).Trim().ToLowerInvariant();
            string hostname = (doc.Hostname ?? string.Empty).Trim().ToLowerInvariant();

            if (doc.Version <= 0)
                throw new InvalidOperationException("Invalid trust document version.");
            if (!string.Equals(hostname, expectedHost, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Trust document hostname mismatch.");
            if (doc.SpkiSha256 == null || doc.SpkiSha256.Length == 0 || doc.SpkiSha256.Length > MaxPinCount)
                throw new InvalidOperationException("Expected 1 to 16 SPKI pins.");

            HashSet<string> pins = new HashSet<string>(StringComparer.Ordinal);
            for (int i = 0; i < doc.SpkiSha256.Length; i++)
            {
                string hash = doc.SpkiSha256[i];
                if (!IsValidHash(hash))
                    throw new InvalidOperationException("Invalid SPKI SHA-256 hash.");
                pins.Add(hash);
            }

            // The host stored is the normalized one, so it produces the same cache key that
            // ExpectedPinHostname lookups use.
            return new SpkiPinCache.SpkiPins(hostname, pins);
        }

        /// <summary>
        /// Walks the certificate's DER just far enough to reach SubjectPublicKeyInfo. The path is:
        /// outer SEQUENCE, TBSCertificate SEQUENCE, an optional [0] version, then the serial
        /// INTEGER and the signature algorithm, issuer, validity and subject SEQUENCEs. The
        /// complete SPKI element, tag and length bytes included, is hashed with SHA-256 and
        /// returned as Base64, which for 32 bytes is always 44 characters. Any structural mismatch
        /// throws InvalidOperationException.
        /// </summary>
        internal static string ComputeSpkiSha256Base64(X509Certificate2 certificate)
        {
            if (certificate == null)
                throw new ArgumentNullException("certificate");

            byte[] raw = certificate.RawData;
            int certOffset = 0;
            DerRange certificateRange = ReadDer(raw, ref certOffset, raw.Length);
            // The outer SEQUENCE must consume the entire buffer, so trailing bytes are rejected.
            if (certificateRange.Tag != 0x30 || certOffset != raw.Length)
                throw new InvalidOperationException("Invalid certificate DER.");

            int certBodyOffset = certificateRange.BodyStart;
            DerRange tbsRange = ReadDer(raw, ref certBodyOffset, certificateRange.BodyEnd);
            if (tbsRange.Tag != 0x30)
                throw new InvalidOperationException("Missing TBSCertificate.");

            int tbsOffset = tbsRange.BodyStart;

            // [0] version is optional on the wire; when absent, the first element is serialNumber.
            if (tbsOffset < tbsRange.BodyEnd && raw[tbsOffset] == 0xA0)
                ReadDer(raw, ref tbsOffset, tbsRange.BodyEnd);

            // Each ReadDer call skips one whole field and checks only its tag; the contents of
            // these five fields are never examined.
            byte[] requiredOrder = new byte[] { 0x02, 0x30, 0x30, 0x30, 0x30 }; // serial, sigAlg, issuer, validity, subject
            for (int i = 0; i < requiredOrder.Length; i++)
            {
                DerRange range = ReadDer(raw, ref tbsOffset, tbsRange.BodyEnd);
                if (range.Tag != requiredOrder[i])
                    throw new InvalidOperationException("Unexpected TBSCertificate field.");
            }

            // Next element must be SubjectPublicKeyInfo.
            DerRange spkiRange = ReadDer(raw, ref tbsOffset, tbsRange.BodyEnd);
            if (spkiRange.Tag != 0x30)
                throw new InvalidOperationException("Missing SubjectPublicKeyInfo.");

            // The range WholeStart to WholeEnd includes the header; hashing only the body would
            // produce a different pin.
            byte[] spki = new byte[spkiRange.WholeEnd - spkiRange.WholeStart];
            Buffer.BlockCopy(raw, spkiRange.WholeStart, spki, 0, spki.Length);

            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(spki);
                return Convert.ToBase64String(hash);
            }
        }

        /// <summary>
        /// Accepts only strings that decode to exactly 32 bytes and re-encode to identical text.
        /// Every accepted pin therefore has the single form ComputeSpkiSha256Base64 produces, so
        /// ordinal set lookups can match it. Malformed Base64 throws inside and yields false.
        /// </summary>
        private static bool IsValidHash(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            try
            {
                byte[] raw = Convert.FromBase64String(value);
                if (raw == null || raw.Length != 32)
                    return false;
                return string.Equals(Convert.ToBase64String(raw), value, StringComparison.Ordinal);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads one tag-length header at offset, moves offset past the whole element and returns
        /// its bounds; end is the limit of the enclosing element. Only single-byte tags are
        /// handled. In short form, a length byte below 0x80 is itself the length. In long form, its
        /// low seven bits give the number of length bytes that follow, from 1 to 4. Example: 30 82
        /// 01 0A gives tag 0x30, two length bytes and length 266, with the body starting four bytes
        /// after start.
        /// </summary>
        private static DerRange ReadDer(byte[] bytes, ref int offset, int end)
        {
            int start = offset;
            // At least a tag byte and a length byte must fit before end.
            if (offset + 2 > end)
                throw new InvalidOperationException("Truncated DER.");

            byte tag = bytes[offset++];
            int lengthByte = bytes[offset++];
            int length = lengthByte;

            if ((lengthByte & 0x80) != 0)
            {
                int octets = lengthByte & 0x7F;
                if (octets == 0 || octets > 4 || offset + octets > end)
                    throw new InvalidOperationException("Invalid DER length.");

                length = 0;
                for (int i = 0; i < octets; i++)
                    length = (length << 8) | bytes[offset++];
            }

            // The body must fit inside its container, so no field can run past its parent.
            if (length > (end - offset))
                throw new InvalidOperationException("DER length exceeds container.");

            int bodyStart = offset;
            int wholeEnd = offset + length;
            offset = wholeEnd;

            return new DerRange
            {
                Tag = tag,
                WholeStart = start,
                WholeEnd = wholeEnd,
                BodyStart = bodyStart,
                BodyEnd = wholeEnd
            };
        }

        /// <summary>
        /// Shape of the trust API JSON; the DataMember names map the properties to the keys
        /// version, hostname and spki_sha256.
        /// </summary>
        [DataContract]
        private sealed class TrustDocument
        {
            [DataMember(Name = "version")]
            public int Version { get; set; }

            [DataMember(Name = "hostname")]
            public string Hostname { get; set; }

            [DataMember(Name = "spki_sha256")]
            public string[] SpkiSha256 { get; set; }
        }

        /// <summary>
        /// Byte offsets into the certificate: Whole covers header and body, Body covers only the
        /// contents. ReadDer always sets BodyEnd equal to WholeEnd.
        /// </summary>
        private struct DerRange
        {
            internal byte Tag;
            internal int WholeStart;
            internal int WholeEnd;
            internal int BodyStart;
            internal int BodyEnd;
        }
    }

    public static class SpkiPinningManager
    {
        public const string TrustInfoApiUrl = "https://trust-api.service.example/api-trust";
        public const string ExpectedPinHostname = "api.service.example";
        private const string TrustApiHost = "trust-api.service.example";
        /// <summary>
        /// SPKI pin for the trust API host itself.
        /// </summary>
        private static readonly string[] TrustApiBootstrapSpkiSha256Base64 = new string[]
        {
            "Q41U68TkM5ad1Hlcqsm00RuRuqJkvsasrMiQbbIhnT8="
        };

        /// <summary>
        /// ThreadStatic gives each thread its own counter, starting at zero. BeginPinnedRequest
        /// raises it and EndPinnedRequest lowers it, never below zero.
        /// </summary>
        [ThreadStatic]
        private static int _enforcePinningDepth;
        /// <summary>
        /// CallbackLock serializes assignments to the global validation callback. FetchLock lets
        /// only one thread contact the trust API at a time.
        /// </summary>
        private static readonly object CallbackLock = new object();
        private static readonly object FetchLock = new object();

        /// <summary>
        /// Returns false, without installing the callback, when no pins can be obtained. On true
        /// the calling thread is inside a pinned request, and EndPinnedRequest lowers the counter
        /// again.
        /// </summary>
        public static bool PreparePinnedHttps(string configPath)
        {
            if (!EnsureValidPins(configPath))
                return false;

            BeginPinnedRequest();
            return true;
        }

        /// <summary>
        /// A cached pin set that has not expired returns true immediately. Otherwise the fetch runs
        /// under FetchLock. Every failure, including an exception, is traced and returns false.
        /// </summary>
        public static bool EnsureValidPins(string configPath)
        {
            try
            {
                SpkiPinCache.SpkiPins cached = SpkiPinCache.Shared.GetPins(ExpectedPinHostname);
                if (cached != null && cached.Hashes != null && cached.Hashes.Count > 0)
                    return true;

                bool fetched;
                lock (FetchLock)
                {
                    fetched = FetchAndCachePins(configPath);
                }
                if (!fetched)
                {
                    TraceWriter.Write(
                        TraceWriter.TraceType.FAILURE,
                        "SPKI Pinning: EnsureValidPins failed; no valid pins available.");
                }
                return fetched;
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "SPKI Pinning: EnsureValidPins failed.");
                return false;
            }
        }

        /// <summary>
        /// Installs the callback before raising the counter. Each call assigns the same method, so
        /// repeated calls still leave one effective callback.
        /// </summary>
        public static void BeginPinnedRequest()
        {
            InstallPinningCallback();
            _enforcePinningDepth++;
        }

        public static void EndPinnedRequest()
        {
            if (_enforcePinningDepth > 0)
                _enforcePinningDepth--;
        }

        /// <summary>
        /// True only if the hash is in the current, unexpired pin set. Once the cache expires,
        /// every hash fails until pins are fetched again.
        /// </summary>
        public static bool IsApprovedSpkiHash(string spkiSha256Base64)
        {
            if (string.IsNullOrEmpty(spkiSha256Base64))
                return false;

            SpkiPinCache.SpkiPins cached = SpkiPinCache.Shared.GetPins(ExpectedPinHostname);
            if (cached == null || cached.Hashes == null || cached.Hashes.Count == 0)
                return false;

            return cached.Hashes.Contains(spkiSha256Base64);
        }

        /// <summary>
        /// Validates only the trust API leaf SPKI so the pins can be fetched
        /// without the normal pin list.
        /// </summary>
        public static bool IsApprovedTrustApiBootstrapSpki(string spkiSha256Base64)
        {
            if (string.IsNullOrEmpty(spkiSha256Base64) ||
                TrustApiBootstrapSpkiSha256Base64 == null ||
                TrustApiBootstrapSpkiSha256Base64.Length == 0)
                return false;

            for (int i = 0; i < TrustApiBootstrapSpkiSha256Base64.Length; i++)
            {
                // Comparison is exact and case-sensitive because Base64 letters are
                // case-significant; an ignore-case match could accept a different hash.
                if (string.Equals(
                    TrustApiBootstrapSpkiSha256Base64[i],
                    spkiSha256Base64,
                    StringComparison.Ordinal))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the cached set through it. The array is empty
        /// when no valid pins are cached.
        /// </summary>
        public static string[] GetCachedPinHashes()
        {
            SpkiPinCache.SpkiPins cached = SpkiPinCache.Shared.GetPins(ExpectedPinHostname);
            if (cached == null || cached.Hashes == null || cached.Hashes.Count == 0)
                return new string[0];

            string[] hashes = new string[cached.Hashes.Count];
            cached.Hashes.CopyTo(hashes);
            return hashes;
        }

        /// <summary>
        /// Once installed, the framework calls this for each TLS handshake. For the trust API host,
        /// chain errors are tolerated but the leaf SPKI must be in the built-in list, and any other
        /// policy error rejects the connection. Every other host must pass normal system validation
        /// and match the pins cached for ExpectedPinHostname, whatever its own name is. Any
        /// rejection or exception is traced and returns false, which fails the handshake.
        /// </summary>
        public static bool ValidateServerCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // The host comes from the HttpWebRequest that started the handshake. Any other sender
            // gives an empty host and takes the general path.
            string requestHost = GetRequestHost(sender);
            if (IsTrustApiHost(requestHost))
            {
                // Chain errors are allowed for the trust API; its SPKI pin is enforced instead.
                if (certificate == null)
                {
                    TraceWriter.Write(
                        TraceWriter.TraceType.FAILURE,
                        "SPKI Pinning: Trust API presented no server certificate.");
                    return false;
                }
                // Masks out the chain-error bit and rejects if any other bit remains. For example,
                // RemoteCertificateChainErrors alone passes, while RemoteCertificateChainErrors
                // plus RemoteCertificateNameMismatch fails.
                if ((sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateChainErrors) != 0)
                {
                    TraceWriter.Write(
                        TraceWriter.TraceType.FAILURE,
                        "SPKI Pinning: Trust API TLS rejected.");
                    return false;
                }

                // Wraps a plain X509Certificate so RawData is available for the DER walk.
                X509Certificate2 bootstrapLeaf = certificate as X509Certificate2;
                if (bootstrapLeaf == null)
                    bootstrapLeaf = new X509Certificate2(certificate);

                try
                {
                    string spki = SpkiPinValidator.ComputeSpkiSha256Base64(bootstrapLeaf);
                    if (!IsApprovedTrustApiBootstrapSpki(spki))
                    {
                        TraceWriter.Write(
                            TraceWriter.TraceType.FAILURE,
                            "SPKI Pinning: Trust API bootstrap SPKI mismatch.");
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    TraceWriter.Write(
                        TraceWriter.TraceType.FAILURE,
                        "SPKI Pinning: Trust API bootstrap SPKI computation failed.");
                    return false;
                }
            }

            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                TraceWriter.Write(
                    TraceWriter.TraceType.FAILURE,
                    "SPKI Pinning: System trust evaluation failed.");
                return false;
            }

            // After the one-hour cache expires, every connection to a host other than the trust
            // API fails here until EnsureValidPins fetches pins again.
            SpkiPinCache.SpkiPins cachedPins = SpkiPinCache.Shared.GetPins(ExpectedPinHostname);
            if (cachedPins == null || cachedPins.Hashes == null || cachedPins.Hashes.Count == 0)
            {
                TraceWriter.Write(
                    TraceWriter.TraceType.FAILURE,
                    "SPKI Pinning: No valid cached SPKI pins during TLS.");
                return false;
            }

            X509Certificate2 leaf = certificate as X509Certificate2;
            if (leaf == null && certificate != null)
                leaf = new X509Certificate2(certificate);
            if (leaf == null)
            {
                TraceWriter.Write(
                    TraceWriter.TraceType.FAILURE,
                    "SPKI Pinning: Leaf certificate missing.");
                return false;
            }

            try
            {
                string spki = SpkiPinValidator.ComputeSpkiSha256Base64(leaf);
                if (!cachedPins.Hashes.Contains(spki))
                {
                    TraceWriter.Write(
                        TraceWriter.TraceType.FAILURE,
                        "SPKI Pinning: SPKI hash mismatch.");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                TraceWriter.Write(
                    TraceWriter.TraceType.FAILURE,
                    "SPKI Pinning: Failed to calculate leaf SPKI hash.");
                return false;
            }
        }

        private static void InstallPinningCallback()
        {
            lock (CallbackLock)
            {
                ServicePointManager.ServerCertificateValidationCallback =
                    new RemoteCertificateValidationCallback(ValidateServerCertificate);
            }
        }

        /// <summary>
        /// Forces TLS 1.2 for the whole process and installs the callback first, so the trust API
        /// connection is checked against the built-in pin. The proxy is bypassed twice: the default
        /// proxy is cleared for the call and restored in finally, and the request itself uses an
        /// empty proxy. The body is validated before anything is stored, so a rejected document
        /// leaves the cache unchanged.
        /// </summary>
        private static bool FetchAndCachePins(string configPath)
        {
            IWebProxy originalProxy = null;
            bool proxyOverridden = false;

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                InstallPinningCallback();

                originalProxy = WebRequest.DefaultWebProxy;
                WebRequest.DefaultWebProxy = null;
                proxyOverridden = true;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(TrustInfoApiUrl);
                request.Method = "GET";
                request.Accept = "application/json";
                request.UserAgent = "Brivedor Sync";
                request.KeepAlive = false;
                request.Timeout = 30000;
                request.Proxy = GlobalProxySelection.GetEmptyWebProxy();

                // The certificate bytes from ScriptHandler are loaded and attached as a client
                // certificate for the TLS handshake.
                byte[] pfxBytes = ScriptHandler.GetClientCertificate();
                request.ClientCertificates.Add(new X509Certificate2(pfxBytes));

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    int statusCode = (int)response.StatusCode;
                    // Any status outside 200 to 299 that reaches this point is rejected.
                    if (statusCode < 200 || statusCode > 299)
                    {
                        TraceWriter.Write(
                            TraceWriter.TraceType.FAILURE,
                            "SPKI Pinning: Unexpected HTTP status from trust API.");
                        return false;
                    }

                    byte[] body;
                    using (Stream stream = response.GetResponseStream())
                    {
                        if (stream == null)
                        {
                            TraceWriter.Write(
                                TraceWriter.TraceType.FAILURE,
                                "SPKI Pinning: Empty trust API response stream.");
                            return false;
                        }
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The whole body is read into memory, because the validator needs a
                            // byte array.
                            stream.CopyTo(ms);
                            body = ms.ToArray();
                        }
                    }

                    // Throws on an invalid document, and the catch below turns that into false.
                    SpkiPinCache.SpkiPins pins = SpkiPinValidator.ValidateTrustDocument(body, ExpectedPinHostname);
                    SpkiPinCache.Shared.SetPins(pins);
                    return true;
                }
            }
            catch (WebException wex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "SPKI Pinning: Trust API request failed.");
                return false;
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "SPKI Pinning: Failed to fetch/validate trust document.");
                return false;
            }
            finally
            {
                // Restores the proxy only if it was actually replaced, so an exception thrown
                // earlier leaves the default proxy untouched.
                if (proxyOverridden)
                    WebRequest.DefaultWebProxy = originalProxy;
            }
        }

        private static string GetRequestHost(object sender)
        {
            HttpWebRequest request = sender as HttpWebRequest;
            if (request != null && request.RequestUri != null)
                return request.RequestUri.Host;
            return string.Empty;
        }

        /// <summary>
        /// Exact host match that ignores case; an empty host never matches.
        /// </summary>
        private static bool IsTrustApiHost(string host)
        {
            return string.Equals(host, TrustApiHost, StringComparison.OrdinalIgnoreCase);
        }
    }
}
