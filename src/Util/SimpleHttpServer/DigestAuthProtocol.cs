/*
 * Checks HTTP Digest Authorization headers on HttpListener requests and maps the outcome to a
 * status code, adding a WWW-Authenticate challenge with a fresh nonce whenever it answers 401.
 * AuthenticateUser calls ValidateAuthHeader. That method parses the header with DigestHeaderParser
 * and recomputes the expected response from the configured Realm, Username and Password. It then
 * asks the shared NonceValueManager to count one more use of the client's nonce. The client's nc
 * value must equal that server-side count, so each count is accepted once per nonce. Nonces that
 * are unknown or have reached their reuse limit produce a stale challenge rather than a plain
 * rejection.
 */
using System;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace AudioNote.Util.SimpleHttpServer
{
    /// <summary>
    /// Implementation of HTTP Digest authentication. Not a complete implementation of the RFC; only
    /// supports the "auth" QOP.
    /// </summary>
    internal class DigestAuthProtocol : AuthProtocolBase
    {
        /// <summary>
        /// Result of validating an Authorization header.
        /// </summary>
        private enum ValidateHeaderResult
        {
            Invalid,
            Valid,
            /// <summary>
            /// Stale means the digest matched but the nonce is unknown or used up; the caller
            /// answers with a new challenge marked stale="true".
            /// </summary>
            Stale,
            BadRequest
        };

        /// <summary>
        /// Shared by every request this instance authenticates; it issues the nonces placed in
        /// challenges and tracks how often each one has been used.
        /// </summary>
        private NonceValueManager nonceValueMgr;

        /// <summary>
        /// The name of the authentication realm
        /// </summary>
        public string Realm { get; set; }

        /// <summary>
        /// The username of the user who is authorized to access protected pages
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// The password of the user who is authorized to access protected pages
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Ctor.
        /// </summary>
        public DigestAuthProtocol()
            : base()
        {
            Realm = "";
            Username = "";
            Password = "";

            nonceValueMgr = new NonceValueManager();
        }

        public override HttpStatusCode AuthenticateUser(HttpListenerContext context)
        {
            // Verify the authorization header
            switch (ValidateAuthHeader(context))
            {
                case ValidateHeaderResult.BadRequest:
                    return HttpStatusCode.BadRequest;
                case ValidateHeaderResult.Invalid:
                    // A missing header also lands here; passing null leaves the stale parameter
                    // out of the challenge entirely.
                    context.Response.Headers["Www-Authenticate"] = GetAuthHeader(null);
                    return HttpStatusCode.Unauthorized;
                case ValidateHeaderResult.Stale:
                    context.Response.Headers["Www-Authenticate"] = GetAuthHeader(true);
                    return HttpStatusCode.Unauthorized;
                case ValidateHeaderResult.Valid:
                    return HttpStatusCode.OK;
                default:
                    // Only reachable for a value outside the four defined results.
                    return HttpStatusCode.InternalServerError;
            }
        }

        /// <summary>
        /// Validates the HTTP Authorization header.
        /// </summary>
        /// <param name="context">HTTP context</param>
        /// <returns>Result of validation</returns>
        private ValidateHeaderResult ValidateAuthHeader(HttpListenerContext context)
        {
            string authHeader = context.Request.Headers["Authorization"];
            if (authHeader == null)
                return ValidateHeaderResult.Invalid;

            DigestHeaderParser parser = new DigestHeaderParser();
            if (!parser.ParseHeader(authHeader))
                return ValidateHeaderResult.BadRequest;

            string headerUsername = parser["username"];
            string headerRealm = parser["realm"];
            string headerNonce = parser["nonce"];
            string headerNCValue = parser["nc"];
            string headerCNonce = parser["cnonce"];
            string headerDigestURI = parser["uri"];
            string headerDigestResponse = parser["response"];

            // All seven parameters are required; qop is not read from the header, and "auth" is
            // assumed when computing the digest.
            if ((headerUsername == null) || (headerRealm == null) || (headerNonce == null) ||
                (headerNCValue == null) || (headerCNonce == null) ||
                (headerDigestURI == null) || (headerDigestResponse == null))
            {
                return ValidateHeaderResult.BadRequest;
            }

            // The constructor sets Username to "", so the header's username is used only when
            // Username has been set to null.
            string actualUsername = Username ?? headerUsername;
            string digest = CalculateDigest(actualUsername, Realm, Password,
                headerNonce, headerNCValue, headerCNonce, "auth",
                context.Request.HttpMethod, headerDigestURI);

            // Case-insensitive, so a client sending uppercase hex still matches the lowercase
            // output of ComputeMD5.
            if (!digest.Equals(headerDigestResponse, StringComparison.InvariantCultureIgnoreCase))
                return ValidateHeaderResult.Invalid;

            int nonceValueUseCount;
            bool staleNonceValue;
            // The digest is checked first, so requests with wrong credentials do not consume uses
            // of a nonce.
            if (!nonceValueMgr.IncrementUseCount(headerNonce,
                out nonceValueUseCount, out staleNonceValue))
            {
                // A nonce that was never issued or was evicted by Generate is reported as Stale,
                // not Invalid.
                return ValidateHeaderResult.Stale;
            }

            if (staleNonceValue)
                return ValidateHeaderResult.Stale;

            int ncValue;
            // nc is hexadecimal; for example "0000000a" parses to 10.
            if (!int.TryParse(headerNCValue, NumberStyles.HexNumber,
                CultureInfo.InvariantCulture.NumberFormat, out ncValue))
            {
                return ValidateHeaderResult.BadRequest;
            }

            // Example: with a fresh nonce the count goes from 0 to 1, so the request must carry
            // nc=00000001. Replaying that request raises the count to 2 and fails here. The count
            // has already been incremented even when this check fails.
            if (nonceValueUseCount != ncValue)
                return ValidateHeaderResult.Invalid;

            return ValidateHeaderResult.Valid;
        }

        /// <summary>
        /// Composes the value of the HTTP WWW-Authenticate header.
        /// </summary>
        /// <param name="stale">Flags whether the previous request was rejected because
        /// the server-generated nonce value was stale. Can be null.</param>
        /// <returns>Header value</returns>
        private string GetAuthHeader(bool? stale)
        {
            // Every challenge issues a new nonce, and this can evict the oldest outstanding one.
            string nonceValue = nonceValueMgr.Generate();
            string s = string.Format("Digest realm={0}, nonce={1}, qop=\"auth\", algorithm=\"MD5\"",
                QuoteString(Realm), QuoteString(nonceValue));
            if (stale != null)
                s += string.Format(", stale=\"{0}\"", stale.Value ? "true" : "false");
            return s;
        }

        /// <summary>
        /// Computes the MD5 hash for a string.
        /// </summary>
        /// <param name="data">The string to hash</param>
        /// <returns>The MD5 hash</returns>
        private string ComputeMD5(string data)
        {
            MD5 md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(data));

            StringBuilder builder = new StringBuilder();
            // "x2" writes two lowercase hex digits per byte, turning the 16-byte MD5 into a
            // 32-character string.
            foreach (byte ch in hash)
                builder.Append(string.Format("{0:x2}", ch));

            return builder.ToString();
        }

        private string GetA1(string username, string realm, string password)
        {
            return string.Format("{0}:{1}:{2}", username, realm, password);
        }

        private string GetA2(string method, string digestURI)
        {
            return string.Format("{0}:{1}", method, digestURI);
        }

        private string GetKD(string secret, string data)
        {
            return ComputeMD5(secret + ":" + data);
        }

        private string CalculateDigest(string username, string realm, string password,
            string nonceValue, string ncValue, string cnonceValue, string qopValue,
            string method, string digestURI)
        {
            // The result is MD5(MD5(user:realm:password) + ":" +
            // nonce:nc:cnonce:qop:MD5(method:uri)), which is the value the client sends as
            // response.
            string A1 = ComputeMD5(GetA1(username, realm, password));
            string A2 = ComputeMD5(GetA2(method, digestURI));
            string unhashedDigest = string.Join(":", new[]
            {
                nonceValue, ncValue, cnonceValue, qopValue, A2
            });
            return GetKD(A1, unhashedDigest);
        }

        private string QuoteString(string str)
        {
            // Embedded quotes are backslash-escaped, so ab"c becomes "ab\"c".
            return "\"" + str.Replace("\"", "\\\"") + "\"";
        }
    }
}
