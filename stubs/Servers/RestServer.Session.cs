// Stand-in for the web-API session server (not available here): the login part of the REST stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace CALRIRIX.StandIns
{
    /// <summary>
    /// The session login, answered from stubs/data/restlogins.xml (passwords) and users.xml (accounts):
    /// <list type="bullet">
    /// <item>GET session/encryptionKey: {"encryptionKey": the server's RSA public key (X.509
    /// SubjectPublicKeyInfo, DER, base64), "timeStamp": when the key was made (ms since 1970)};</item>
    /// <item>POST session with {"username", "password", "enc"}: with enc true the password is the
    /// base64 of the RSA (PKCS#1 v1.5) encryption of "password|timeStamp" under that key; else
    /// it is plain. A known user with the right password (and, encrypted, the key's timeStamp)
    /// gets 200 and the login reply (accounts, current account, client id, currency); anything
    /// else 401 with globalErrors ["service.security.authentication.failure-invalid-details"].</item>
    /// </list>
    /// </summary>
    public partial class RestServer
    {
        public const string InvalidDetails = "service.security.authentication.failure-invalid-details";

        private readonly RSACryptoServiceProvider _rsa = new RSACryptoServiceProvider(1024);
        private readonly long _keyTimeStamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        private readonly Lazy<XElement> _logins = new Lazy<XElement>(() => XElement.Load(StandInServer.DataFile("restlogins.xml")));
        private readonly Lazy<XElement> _users = new Lazy<XElement>(() => XElement.Load(StandInServer.DataFile("users.xml")));

        /// <summary>
        /// The public key as X.509 SubjectPublicKeyInfo (DER).
        /// </summary>
        private byte[] PublicKey
        {
            get
            {
                RSAParameters key = _rsa.ExportParameters(false);
                byte[] rsaKey = Der(0x30, Der(0x02, Unsigned(key.Modulus)).Concat(Der(0x02, Unsigned(key.Exponent))).ToArray());
                byte[] algorithm = { 0x30, 0x0d, 0x06, 0x09, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x01, 0x01, 0x01, 0x05, 0x00 };
                return Der(0x30, algorithm.Concat(Der(0x03, new byte[] { 0 }.Concat(rsaKey).ToArray())).ToArray());
            }
        }

        private void LogIn(HttpListenerRequest request, HttpListenerResponse reply)
        {
            JObject body = JObject.Parse(ReadText(request));
            string user = (string)body["username"] ?? string.Empty;
            string password = (string)body["password"] ?? string.Empty;
            if ((bool?)body["enc"] == true)
                password = Decrypt(password);

            XElement login = _logins.Value.Elements("Login").FirstOrDefault(l => (string)l.Attribute("User") == user);
            XElement account = _users.Value.Elements("User").FirstOrDefault(u => (string)u.Attribute("Name") == user);
            if (login == null || account == null || password != (string)login.Attribute("Password"))
            {
                Send(reply, 401, JsonType, Encoding.UTF8.GetBytes(new JObject(
                    new JProperty("globalErrors", new JArray(InvalidDetails)),
                    new JProperty("statusCode", 401)).ToString()));
                return;
            }
            SendJson(reply, new
            {
                authenticationStatus = "AUTHENTICATED",
                clientId = (string)login.Attribute("ClientId"),
                L2UserName = user,
                currentAccountId = (string)account.Attribute("Account"),
                currencyIsoCode = (string)login.Attribute("Currency"),
                currencySymbol = (string)login.Attribute("Symbol"),
                jSessionId = Guid.NewGuid().ToString("N"),
                accounts = account.Elements("Account").Select(a => new
                {
                    accountId = (string)a.Attribute("ID"),
                    accountName = (string)a.Attribute("Description"),
                    accountType = (string)a.Attribute("SiteType"),
                    preferred = (string)a.Attribute("ID") == (string)account.Attribute("Account")
                }).ToList()
            });
        }

        /// <summary>
        /// The password of an encrypted "password|timeStamp" made with the current key; null when it
        /// does not decrypt or names another key's time.
        /// </summary>
        private string Decrypt(string encrypted)
        {
            string text;
            try
            {
                text = Encoding.UTF8.GetString(_rsa.Decrypt(Convert.FromBase64String(encrypted), false));
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return null;
            }
            int bar = text.LastIndexOf('|');
            return bar >= 0 && text.Substring(bar + 1) == _keyTimeStamp.ToString() ? text.Substring(0, bar) : null;
        }

        private static byte[] Unsigned(byte[] value)
        {
            return (value[0] & 0x80) != 0 ? new byte[] { 0 }.Concat(value).ToArray() : value;
        }

        /// <summary>
        /// One DER field: tag, length (short or long form) and content.
        /// </summary>
        private static byte[] Der(byte tag, byte[] content)
        {
            var field = new List<byte> { tag };
            if (content.Length < 0x80)
            {
                field.Add((byte)content.Length);
            }
            else
            {
                var length = new List<byte>();
                for (int n = content.Length; n > 0; n >>= 8)
                    length.Insert(0, (byte)(n & 0xff));
                field.Add((byte)(0x80 | length.Count));
                field.AddRange(length);
            }
            field.AddRange(content);
            return field.ToArray();
        }
    }
}
