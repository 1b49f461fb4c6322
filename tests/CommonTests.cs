/*
 * Exercises the shared helpers one fact at a time: key pairs, encryption and signing, hashes, XML
 * and JSON serialization, compression, enum descriptions, sender status conversion, a string
 * extension, WCF binding setup and trace output. One key pair is made in the static constructor
 * and shared by the key, encryption and signature tests, so keys are generated once for the class.
 * The assembly attribute turns off parallel running of test collections, which keeps tests that
 * touch process-wide state, such as the Trace listener list, from overlapping.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using DocExchange.Common;
using DocExchange.Common.DataTypes;
using DocExchange.DataContracts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Filled once by the static constructor; the tests only read them.
        /// </summary>
        static readonly string PublicKey, PrivateKey;

        static CommonTests()
        {
            // GenerateKeys returns both halves through out parameters, and a static constructor is
            // where static readonly fields can be assigned this way.
            CryptoUtils.GenerateKeys(out PublicKey, out PrivateKey);
        }

        [Fact]
        public void AuthCodeDependsOnLoginAndPassword()
        {
            // The same login and password must give the same 40-character code, and changing
            // either part must change it, so the code depends on both inputs.
            var code = CryptoUtils.GenerateAuth("alice", "secret");
            Assert.Equal(code, CryptoUtils.GenerateAuth("alice", "secret"));
            Assert.Equal(40, code.Length);
            Assert.NotEqual(code, CryptoUtils.GenerateAuth("alice", "secret2"));
            Assert.NotEqual(code, CryptoUtils.GenerateAuth("bob", "secret"));
        }

        [Fact]
        public void PublicKeyIsDerivedFromPrivate()
        {
            // Only the private key text holds a <D> element, and GetPublicFromPrivate must
            // reproduce the public key text exactly.
            Assert.Contains("<D>", PrivateKey);
            Assert.DoesNotContain("<D>", PublicKey);
            Assert.Equal(PublicKey, CryptoUtils.GetPublicFromPrivate(PrivateKey));
        }

        [Fact]
        public void EncryptDecryptSpansBlocksAndKeepsNonAscii()
        {
            // Twenty repeats of a Cyrillic phrase with dashes, quotes and the numero sign give a
            // long non-ASCII text, long enough to need more than one encryption block.
            var text = string.Concat(System.Linq.Enumerable.Repeat("Счёт №42 — ООО «Альфа»; ", 20));
            var encrypted = CryptoUtils.EncryptString(text, PublicKey);
            // Integer division by 344 exceeds one only when the ciphertext is at least 688
            // characters, i.e. at least two such units long.
            Assert.True(encrypted.Length / 344 > 1);
            Assert.Equal(text, CryptoUtils.DecryptString(encrypted, PrivateKey));
        }

        [Fact]
        public void SignatureVerifiesOnlyTheSignedText()
        {
            // A signature must verify against the text it was made over and fail for any other
            // text, including Cyrillic inputs.
            var sign = CryptoUtils.SignString("<doc>1</doc>", PrivateKey);
            Assert.True(CryptoUtils.VerifySignedHash("<doc>1</doc>", sign, PublicKey));
            Assert.False(CryptoUtils.VerifySignedHash("<doc>2</doc>", sign, PublicKey));
            Assert.False(CryptoUtils.VerifySignedHash("ООО Гамма", CryptoUtils.SignString("ООО Альфа", PrivateKey), PublicKey));
        }

        [Fact]
        public void HashesAndVerifyHash()
        {
            // GetHash gives lowercase hex; the expected values are the standard MD5 and SHA-1
            // digests of "abc". VerifyHash accepts the uppercase form, so its comparison ignores
            // case.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Utils.GetHash("abc"));
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", SHA1Utils.GetHash("abc"));
            Assert.True(MD5Utils.VerifyHash("abc", "900150983CD24FB0D6963F7D28E17F72"));
            Assert.False(MD5Utils.VerifyHash("abd", "900150983cd24fb0d6963f7d28e17f72"));
            Assert.True(SHA1Utils.VerifyHash("abc", "A9993E364706816ABA3E25717850C26C9CD0D89D"));
            // An MD5 hex string is shorter than a SHA-1 one, so it cannot match.
            Assert.False(SHA1Utils.VerifyHash("abc", MD5Utils.GetHash("abc")));
            // Null input yields an empty string instead of throwing.
            Assert.Equal(string.Empty, MD5Utils.GetHash(null));
            Assert.Equal(string.Empty, SHA1Utils.GetHash(null));
        }

        [Fact]
        public void XmlAndJsonRoundTrips()
        {
            var doc = new NetDocument { Id = "1", Number = "Н-1", Status = 2, Format = NetDocumentFormat.Doc27,
                From = new OrganizationAddress { INN = "77", Name = "Альфа" } };

            // Three round trips of the same object: XML string, JSON string and XML file; each
            // copy must keep the number, status, format enum and nested sender.
            var fromXml = SerializeUtils.ObjectFromXml<NetDocument>(SerializeUtils.ObjectToXml(doc));
            var fromJson = SerializeUtils.ObjectFromJson<NetDocument>(SerializeUtils.ObjectToJson(doc));
            // GetTempFileName creates an empty file that ObjectToXmlFile then writes over; it is
            // deleted right after reading it back.
            var file = Path.GetTempFileName();
            SerializeUtils.ObjectToXmlFile(file, doc);
            var fromFile = SerializeUtils.ObjectFromXmlFile<NetDocument>(file);
            File.Delete(file);

            foreach (var copy in new[] { fromXml, fromJson, fromFile })
            {
                Assert.Equal("Н-1", copy.Number);
                Assert.Equal(2, copy.Status);
                Assert.Equal(NetDocumentFormat.Doc27, copy.Format);
                // OrganizationAddress.ToString joins INN and name with " | ", so this one check
                // covers both fields.
                Assert.Equal("77 | Альфа", copy.From.ToString());
            }
        }

        [Fact]
        public void CompressionRoundTrip()
        {
            // A 500-fold repeat compresses well, so the result must be shorter than the input; the
            // Cyrillic text also checks that characters survive.
            var text = string.Concat(System.Linq.Enumerable.Repeat("Прайс-лист; ", 500));
            var compressed = ZipperUnzipper.CompressString(text);
            Assert.True(compressed.Length < text.Length);
            Assert.Equal(text, ZipperUnzipper.DecompressString(compressed));
        }

        /// <summary>
        /// Two members carry Description attributes and Delete has none, to test the fallback to
        /// the member name.
        /// </summary>
        [Flags]
        enum Rights
        {
            [System.ComponentModel.Description("Чтение")] Read = 1,
            [System.ComponentModel.Description("Запись")] Write = 2,
            Delete = 4
        }

        [Fact]
        public void EnumDescriptions()
        {
            // A member without a Description falls back to its name; for Read | Delete,
            // GetDescriptionList joins the parts with a comma and no space.
            Assert.Equal("Загружен получателем", EnumHelper.GetDescription(DocumentStatus.Processed));
            Assert.Equal("Delete", EnumHelper.GetDescription(Rights.Delete));
            Assert.Equal("Чтение,Delete", EnumHelper.GetDescriptionList(Rights.Read | Rights.Delete));
        }

        [Fact]
        public void SenderMayOnlySendSomeStatuses()
        {
            // A sender may pass Canceled through unchanged, while Processed is not accepted from a
            // sender and comes back as NotSended.
            Assert.Equal(DocumentStatus.Canceled, DocumentStatusConverter.ValidateAndConvertForSender((int)DocumentStatus.Canceled));
            Assert.Equal(DocumentStatus.NotSended, DocumentStatusConverter.ValidateAndConvertForSender((int)DocumentStatus.Processed));
        }

        [Fact]
        public void TrimStatic()
        {
            // TrimStatic trims both ends, keeps inner spaces, and can be called on a null string,
            // returning null.
            Assert.Equal("a b", " a b ".TrimStatic());
            Assert.Null(((string)null).TrimStatic());
            Assert.Equal(string.Empty, string.Empty.TrimStatic());
        }

        [Fact]
        public void WcfConfigurations()
        {
            BasicHttpBinding basic;
            EndpointAddress endPoint;
            // An http address gives a binding with no security; the same call with https gives
            // Transport mode, so the address scheme picks the mode.
            WCFConfigurator.CreateWCFConfigBasicHTTP(out basic, out endPoint, "http://127.0.0.1:8733/DocExchange.svc");
            Assert.Equal(BasicHttpSecurityMode.None, basic.Security.Mode);
            // The received message size limit is raised well above the WCF default of 65536.
            Assert.Equal(65536000, basic.MaxReceivedMessageSize);
            Assert.Equal(new Uri("http://127.0.0.1:8733/DocExchange.svc"), endPoint.Uri);
            // The custom binding is built from the basic binding plus a five-minute timeout.
            Assert.IsType<CustomBinding>(WCFConfigurator.CreateCustomBindingBasicHTTP(basic, TimeSpan.FromMinutes(5)));
            WCFConfigurator.CreateWCFConfigBasicHTTP(out basic, out endPoint, "https://127.0.0.1:8733/DocExchange.svc");
            Assert.Equal(BasicHttpSecurityMode.Transport, basic.Security.Mode);

            Binding secure;
            // The WS variant takes no address yet still yields an http endpoint, and its binding
            // comes back as a CustomBinding.
            WCFConfigurator.CreateWCFConfigWSHTTP(out secure, out endPoint);
            Assert.IsType<CustomBinding>(secure);
            Assert.Equal("http", endPoint.Uri.Scheme);
        }

        [Fact]
        public void TraceDebugWritesFormattedMessageUnderCategory()
        {
            // A TextWriterTraceListener over a StringWriter captures what is written to Trace;
            // Flush runs before removal so buffered text reaches the writer.
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            try
            {
                TraceAdapter.Debug("Client", "sent {0} of {1}", "3", "5");
                listener.Flush();
            }
            finally
            {
                // Removing in finally keeps the listener from collecting later output even when
                // Debug throws.
                Trace.Listeners.Remove(listener);
            }
            // Debug fills the {0}/{1} placeholders from its arguments and writes the result after
            // the category and a colon.
            Assert.Contains("Client: sent 3 of 5", writer.ToString());
        }
    }
}
