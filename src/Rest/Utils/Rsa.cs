/*
 * Wraps a CryptoAPI RSA provider that encrypts strings with a public key and, when built from a
 * private key, decrypts them back. Keys arrive as DER bytes. ReadField walks them one
 * tag-length-value field at a time, and the Asn1Type subclasses check the tag and trim a leading
 * zero byte. ParsePublicKey or ParsePrivateKey then copy the integers into RSAParameters, which
 * replace the provider's own key. Text passes through UTF-8, optionally through Base64 as well,
 * and the encrypting and decrypting instances must agree on that option.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace CALRIRIX.Business.Rest.Utils
{
    public class Rsa
    {
        /// <summary>
        /// Set only by the key-bytes constructor from isPrivateKey; the modulus/exponent
        /// constructor leaves it false, so those instances cannot decrypt.
        /// </summary>
        private Boolean _canDecrypt = false;
        private Boolean CanDecrypt
        {
            get { return _canDecrypt; }
            set
            {
                if (value != _canDecrypt)
                {
                    _canDecrypt = value;
                }
            }
        }
        private readonly RSACryptoServiceProvider _rsaCsp;
        private const int AT_KEYEXCHANGE= 1;
        private const int PROV_RSA_FULL = 1;

        /// <summary>
        /// Every public constructor runs this first. The provider starts with a key of its own; its
        /// parameters are exported, overwritten with the supplied key and imported back.
        /// PersistKeyInCsp false keeps that key from being stored in the named container.
        /// </summary>
        private Rsa()
        {
            var csp = new CspParameters();
            csp.KeyContainerName = "IG_KeyContainer";
            csp.ProviderType = PROV_RSA_FULL;
            csp.KeyNumber = AT_KEYEXCHANGE;

            _rsaCsp = new RSACryptoServiceProvider(csp);
            _rsaCsp.PersistKeyInCsp = false;
        }

        public Rsa(Byte[] key) : this(key, false, false) { }
        /// <summary>
        /// isPrivateKey chooses both the parser and whether RsaDecrypt is allowed, so the key bytes
        /// must be DER in the layout that parser reads.
        /// </summary>
        public Rsa(Byte[] key, Boolean pointlesslyConvertToBase64BeforeEncryption, Boolean isPrivateKey)
            : this()
        {
            PointlesslyConvertToBase64BeforeEncryption = pointlesslyConvertToBase64BeforeEncryption;
            CanDecrypt = isPrivateKey;
            // The exported struct is only a template: the parser replaces its key fields, and for
            // a public key only Modulus and Exponent are set.
            var rsaKeyInfo = this._rsaCsp.ExportParameters(isPrivateKey);

            if (isPrivateKey)
                rsaKeyInfo = ParsePrivateKey(key, rsaKeyInfo);
            else
                rsaKeyInfo = ParsePublicKey(key, rsaKeyInfo);

            this._rsaCsp.ImportParameters(rsaKeyInfo);
        }

        private Boolean _pointlesslyConvertToBase64BeforeEncryption=false;
        /// <summary>
        /// If only the encrypting side sets this, the decrypted string is the Base64 text; if only
        /// the decrypting side sets it, FromBase64String usually throws a FormatException on
        /// ordinary text.
        /// </summary>
        protected Boolean PointlesslyConvertToBase64BeforeEncryption
        {
            get
            {
                return _pointlesslyConvertToBase64BeforeEncryption;
            }
            set
            {
                _pointlesslyConvertToBase64BeforeEncryption = value;
            }
        }

        /// <summary>
        /// Takes the raw big-endian modulus and exponent as given, with no DER parsing or
        /// leading-zero trimming.
        /// </summary>
        public Rsa(Byte[] modulus, Byte[] exponent)
            : this()
        {
            RSAParameters rsaKeyInfo = this._rsaCsp.ExportParameters(false);
            rsaKeyInfo.Modulus = modulus;
            rsaKeyInfo.Exponent = exponent;
            this._rsaCsp.ImportParameters(rsaKeyInfo);
        }

        public byte[] RsaEncrypt(string data)
        {
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            byte[] clearBytes = utf8Encoding.GetBytes(data);
            // With the option on, the plaintext is encrypted as its Base64 text, which grows by
            // about 4/3: 183 UTF-8 bytes become 244 characters.
            if (PointlesslyConvertToBase64BeforeEncryption)
            {
                clearBytes = utf8Encoding.GetBytes(Convert.ToBase64String(clearBytes));
            }
            // false selects PKCS#1 v1.5 padding, which caps input at the modulus size minus 11
            // bytes, 245 bytes for a 2048-bit key; longer input makes Encrypt throw a
            // CryptographicException.
            return this._rsaCsp.Encrypt(clearBytes, false);
        }
        public string RsaDecrypt(byte[] data)
        {
            if (!CanDecrypt)
            {
                throw new CryptographicException("Unable to Decrypt, class was only initalised with a public encryptionKey");
            }
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            // Undoes RsaEncrypt in reverse order: decrypt, read the result as UTF-8 Base64 text if
            // the option is on, then decode the final bytes as UTF-8.
            byte[] encryptedBytes = this._rsaCsp.Decrypt(data, false);
            if (PointlesslyConvertToBase64BeforeEncryption)
            {
                encryptedBytes = Convert.FromBase64String(utf8Encoding.GetString(encryptedBytes, 0, encryptedBytes.Length));
            }
            return utf8Encoding.GetString(encryptedBytes, 0, encryptedBytes.Length);
        }

        /// <summary>
        /// Expects an outer SEQUENCE holding a SEQUENCE whose contents must match the byte table,
        /// then a BIT STRING wrapping a SEQUENCE of two INTEGERs, modulus first and then exponent.
        /// Passing a Sequence where byte[] is expected goes through Asn1Type's implicit conversion,
        /// so each nested read starts inside the previous field's contents.
        /// </summary>
        protected RSAParameters ParsePublicKey(Byte[] publicKey, RSAParameters rsaKeyInfo)
        {
            Byte[] remainder = null; ;
            Sequence publicKeyDer = ReadField<Sequence>(publicKey, out remainder);
            Sequence identifierSequence = ReadField<Sequence>(publicKeyDer, out remainder);
            Byte[] pkcs1OuterSequenceOid = new Byte[] { 0x06, 0x09, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x01, 0x01, 0x01, 0x05, 0x00 };
            // The raw contents of the first inner sequence are compared in full, so any extra or
            // different byte rejects the key.
            if (!L2Link.SequenceEqual(pkcs1OuterSequenceOid, identifierSequence.Data))
                throw new CryptographicException("Invalid Oid in RSA public encryptionKey");
            // remainder now holds what follows that sequence inside the outer one; BitString has
            // already dropped its leading zero byte, so the nested SEQUENCE tag comes first.
            BitString publicKeyBitString = ReadField<BitString>(remainder, out remainder);
            Sequence publicKeyInner = ReadField<Sequence>(publicKeyBitString, out remainder);
            AsnInteger keyModulus = ReadField<AsnInteger>(publicKeyInner, out remainder);
            AsnInteger keyExponent = ReadField<AsnInteger>(remainder, out remainder);

            rsaKeyInfo.Modulus = keyModulus;
            rsaKeyInfo.Exponent = keyExponent;

            return rsaKeyInfo;
        }

        /// <summary>
        /// Expects an outer SEQUENCE containing a version INTEGER, an algorithm SEQUENCE that is
        /// only stepped over, and an OCTET STRING. That OCTET STRING wraps a SEQUENCE of version,
        /// modulus, public exponent, D, P, Q, DP, DQ and InverseQ, in that order. Both versions are
        /// read only to advance past them.
        /// </summary>
        protected RSAParameters ParsePrivateKey(Byte[] privateKey, RSAParameters rsaKeyInfo)
        {
            Byte[] remainder = null; ;
            Sequence privateKeyDer = ReadField<Sequence>(privateKey, out remainder);
            AsnInteger keyVersion = ReadField<AsnInteger>(privateKeyDer, out remainder);
            Sequence pkcs1OuterSequence = ReadField<Sequence>(remainder, out remainder);
            OctetString privateKeyOctetString = ReadField<OctetString>(remainder, out remainder);
            Sequence pkcs1InnerSequence = ReadField<Sequence>(privateKeyOctetString, out remainder);
            AsnInteger exVersion = ReadField<AsnInteger>(pkcs1InnerSequence, out remainder);
            AsnInteger keyModulus = ReadField<AsnInteger>(remainder, out remainder);
            AsnInteger keyExponent = ReadField<AsnInteger>(remainder, out remainder);
            AsnInteger keyD = ReadField<AsnInteger>(remainder, out remainder);
            AsnInteger keyP = ReadField<AsnInteger>(remainder, out remainder);
            AsnInteger keyQ = ReadField<AsnInteger>(remainder, out remainder);
            AsnInteger keyDP = ReadField<AsnInteger>(remainder, out remainder);
            AsnInteger keyDQ = ReadField<AsnInteger>(remainder, out remainder);
            AsnInteger keyIQ = ReadField<AsnInteger>(remainder, out remainder);

            rsaKeyInfo.Modulus = keyModulus;
            rsaKeyInfo.Exponent = keyExponent;
            // RSACryptoServiceProvider requires D to be as long as the modulus and the five CRT
            // values to be half that, so values made shorter by a stripped zero or a small
            // magnitude are padded back. A 256-byte modulus gives halfLength (256+1)/2 = 128; a
            // 129-byte modulus gives 65.
            int modulusLength = rsaKeyInfo.Modulus.Length;
            int halfLength = (modulusLength + 1) / 2;
            rsaKeyInfo.D = PadLeft(keyD, modulusLength);
            rsaKeyInfo.P = PadLeft(keyP, halfLength);
            rsaKeyInfo.Q = PadLeft(keyQ, halfLength);
            rsaKeyInfo.DP = PadLeft(keyDP, halfLength);
            rsaKeyInfo.DQ = PadLeft(keyDQ, halfLength);
            rsaKeyInfo.InverseQ = PadLeft(keyIQ, halfLength);
            return rsaKeyInfo;
        }

        /// <summary>
        /// Right-aligns value in a zeroed array, which keeps its big-endian value: a 127-byte P
        /// padded to 128 gets one zero byte in front. A value already at or over length comes back
        /// as the same array.
        /// </summary>
        private static Byte[] PadLeft(Byte[] value, int length)
        {
            if (value.Length >= length)
                return value;
            var padded = new Byte[length];
            Buffer.BlockCopy(value, 0, padded, length - value.Length, value.Length);
            return padded;
        }

        /// <summary>
        /// Reads one DER field at the start of data: it checks the tag byte against T's
        /// TypeIdentifier, decodes the length and hands the contents to T's Data setter. T has to
        /// derive from Asn1Type because the tag check reads through that cast.
        /// </summary>
        private T ReadField<T>(Byte[] data, out Byte[] remainder) where T : new()
        {
            remainder = null;
            var offset = 0;
            var instance = new T();
            var asn1Instance = instance as Asn1Type;

            if (data[offset] != asn1Instance.TypeIdentifier)
            {
                throw new CryptographicException("Invalid type identifier");
            }

            offset++;
            var length = 0;

            // High bit set means long form, where the low seven bits count the big-endian length
            // bytes that follow. For 0x82 0x01 0x0F, two bytes give 0x010F = 271; a short-form
            // byte such as 0x20 is itself the length, 32.
            if ((data[offset] & 0x80) > 0)
            {
                var lengthSpecifierSize = data[offset] & ~0x80;

                offset++;

                for (var index = 0; index < lengthSpecifierSize; index++, offset++)
                {
                    if (index > 0)
                    {
                        length <<= 8;
                    }

                    length |= data[offset];
                }
            }
            else
            {
                length = data[offset];
                offset++;
            }

            // If data holds fewer than length bytes after the header, Take just stops early, so
            // Data comes out shorter rather than failing here.
            asn1Instance.Data = L2Link.ToArray(L2Link.Take(L2Link.Skip(data, offset), length));

            // remainder stays null when the field runs to the end of data; otherwise it holds
            // every byte after the field, ready for reading the next sibling.
            if ((offset + length) < data.Length)
            {
                remainder = L2Link.ToArray(L2Link.Skip(data, offset + length));
            }

            return instance;
        }
    }

    /// <summary>
    /// Contents are kept unchanged so nested fields can be read straight from them.
    /// </summary>
    class Sequence : Asn1Type
    {
        public override byte TypeIdentifier
        {
            get { return (byte)0x30; }
        }

        private byte[] _data;
        public override byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }

    /// <summary>
    /// The setter drops a first zero byte, which is the unused-bits count of a DER BIT STRING, so
    /// the wrapped key starts at index 0; an empty value throws because value[0] is read.
    /// </summary>
    class BitString : Asn1Type
    {
        public override byte TypeIdentifier
        {
            get { return (byte)0x03; }
        }

        private byte[] _data;
        public override byte[] Data
        {
            get
            {
                return _data;
            }

            set
            {
                _data = (value[0] == 0) ? L2Link.ToArray(L2Link.Skip(value, 1)) : value;
            }
        }
    }

    /// <summary>
    /// As with BitString, a first byte is dropped only when it is zero; contents that begin with a
    /// SEQUENCE tag pass through unchanged.
    /// </summary>
    class OctetString : Asn1Type
    {
        public override byte TypeIdentifier
        {
            get { return (byte)0x04; }
        }

        private byte[] _data;
        public override byte[] Data
        {
            get
            {
                return _data;
            }

            set
            {
                _data = (value[0] == 0) ? L2Link.ToArray(L2Link.Skip(value, 1)) : value;
            }
        }
    }

    /// <summary>
    /// DER puts a zero byte before a positive integer whose top bit is set. Dropping that one byte
    /// gives the unsigned big-endian form RSAParameters takes, so a 257-byte modulus becomes 256
    /// bytes.
    /// </summary>
    class AsnInteger : Asn1Type
    {
        public override byte TypeIdentifier
        {
            get { return (byte)0x02; }
        }

        private byte[] _data;
        public override byte[] Data
        {
            get { return _data;  }
            set
            {
                _data = (value[0] == 0) ? L2Link.ToArray(L2Link.Skip(value, 1)) : value;
            }
        }
    }

    abstract class Asn1Type
    {
        public abstract byte TypeIdentifier { get; }

        public abstract byte[] Data { get; set; }

        /// <summary>
        /// Lets a parsed field stand wherever byte[] is expected, as ReadField input or as an
        /// RSAParameters member, by yielding its Data.
        /// </summary>
        public static implicit operator byte[](Asn1Type a)
        {
            return a.Data;
        }
    }

    /// <summary>
    /// LINQ-like helpers that the parser applies to byte arrays.
    /// </summary>
    static class L2Link
    {
        /// <summary>
        /// The 4/3 length is truncated, then rounded up to a multiple of 4: for 5 bytes, 6.67
        /// truncates to 6 and rounds up to 8.
        /// </summary>
        public static long GetBase64Length(byte[] binaryData) {
            long base64Len = ((long)(1.3333333333333333*binaryData.Length));  // 1.3333 = 4/3
            if (base64Len % 4 != 0)
            {
                base64Len += 4 - (base64Len % 4);
            }
            return base64Len;
        }

        /// <summary>
        /// Arrays of different length are never equal; otherwise elements are compared pairwise
        /// with CompareTo, the first mismatch returns false, and two empty arrays are equal.
        /// </summary>
        public static bool SequenceEqual<T> (T[] a1, T[] a2) where T : IComparable
        {
            if (a1.Length == a2.Length)
            {
                for (var index = 0; index < a1.Length; index++)
                {
                    if (a1[index].CompareTo(a2[index]) != 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// The loop advances count+1 times, leaving Current on the element at index count, which
        /// the do-while yields first. A source with count or fewer elements yields nothing, and
        /// count 0 yields everything.
        /// </summary>
        public static IEnumerable<TSource> Skip<TSource>(IEnumerable<TSource> source, int count) {
            using (var e = source.GetEnumerator())
            {
                for (int i = 0; i <= count; i++)
                    if (!e.MoveNext()) yield break;
                do yield return e.Current; while (e.MoveNext());
            }
        }

        /// <summary>
        /// Yields at most count items; a count of zero or below yields nothing, and a shorter
        /// source simply ends early.
        /// </summary>
        public static IEnumerable<TSource> Take<TSource>(IEnumerable<TSource> source, int count) {
            int i = 0;
            foreach (TSource item in source) {
                if (i++ >= count) break;
                yield return item;
            }
        }

        /// <summary>
        /// ToArray goes through here, so it throws the same ArgumentNullException on a null source.
        /// </summary>
        public static List<TSource> ToList<TSource>(IEnumerable<TSource> source) {
            if (source == null) throw new ArgumentNullException("source");
            return new List<TSource>(source);
        }

        public static TSource[] ToArray<TSource>(IEnumerable<TSource> source) {
            return ToList(source).ToArray();
        }
    }
}
