/*
 * Generates or imports the organization's private key, keeps it as an option in
 * Repository.Instance and publishes the matching public key to the service. EncryptDocument and
 * DecryptDocument then turn a BaseDocument into a NetDocument's Sign and Data and back again. The
 * format picks the transform: Doc7 encrypts with the own public key derived from the private key,
 * Doc25 with the recipient's public key, and any other format is only compressed. Every service
 * call goes through Thrown, so a failed OperationResult surfaces as an exception.
 */
using DocExchange.Common;
using DocExchange.ComClient.Documents;
using DocExchange.ComClient.ServiceLinks;
using DocExchange.DataContracts;

namespace DocExchange.ComClient.Core
{
    /// <summary>
    /// Ключи шифрования и форматы документов. Свой приватный ключ хранится в локальной базе,
    /// публичные ключи контрагентов кэшируются по ИНН.
    /// </summary>
    public class CryptoKeyAdapter
    {
        const string PrivateKeyOption = "privateKey";

        readonly DocExchangeClient owner;
        readonly DocExchangeServiceClient client;

        public CryptoKeyAdapter(DocExchangeClient owner, DocExchangeServiceClient client)
        {
            this.owner = owner;
            this.client = client;
        }

        public void CreateNewPrivateKey()
        {
            string publicKey, privateKey;
            CryptoUtils.GenerateKeys(out publicKey, out privateKey);
            SaveKeys(privateKey, publicKey);
        }

        public void ImportPrivateKey(string key)
        {
            SaveKeys(key, CryptoUtils.GetPublicFromPrivate(key));
        }

        void SaveKeys(string privateKey, string publicKey)
        {
            Repository.Instance.SetOption(PrivateKeyOption, privateKey);
            // The private key is saved locally before the public key is sent, so if the service
            // rejects the public key, Thrown throws but the new private key stays stored.
            client.SendPublicKey(owner.AuthCode, publicKey).Thrown();
        }

        public string GetPrivateKey()
        {
            return Repository.Instance.GetOption(PrivateKeyOption);
        }

        public bool ValidatePrivateKey()
        {
            return Repository.Instance.HaveOption(PrivateKeyOption)
                && CryptoUtils.GetPublicFromPrivate(GetPrivateKey()) != null;
        }

        /// <summary>
        /// Очищает кэш публичных ключей, возвращает количество удаленных
        /// </summary>
        public int ClearCache()
        {
            int count = Repository.Instance.GetAllKeys().Length;
            Repository.Instance.ClearPublicKeys();
            return count;
        }

        string GetRecipientKey(OrganizationAddress to)
        {
            string key = Repository.Instance.GetPublicKey(to.INN);
            // An empty cached key counts as missing; the key from the service is cached under the
            // recipient's INN, so later documents to that INN skip the call.
            if (string.IsNullOrEmpty(key))
            {
                client.GetPublicKey(out key, owner.AuthCode, to).Thrown();
                Repository.Instance.AddOrUpdateKey(to.INN, key);
            }
            return key;
        }

        public void EncryptDocument(BaseDocument doc, NetDocument netdoc, ComClient.NetDocumentFormat format)
        {
            string xml = SerializeUtils.ObjectToXml(doc);
            string privateKey = GetPrivateKey();

            // The cast goes by number, so it relies on both NetDocumentFormat enums listing their
            // members in the same order; the signature below is taken over the plain XML in every
            // format.
            netdoc.Format = (DataContracts.NetDocumentFormat)(int)format;
            netdoc.Sign = CryptoUtils.SignString(xml, privateKey);
            switch (format)
            {
                case ComClient.NetDocumentFormat.Doc7:
                    netdoc.Data = CryptoUtils.EncryptString(xml, CryptoUtils.GetPublicFromPrivate(privateKey));
                    break;
                case ComClient.NetDocumentFormat.Doc25:
                    netdoc.Data = CryptoUtils.EncryptString(xml, GetRecipientKey(netdoc.To));
                    break;
                default:
                    netdoc.Data = ZipperUnzipper.CompressString(xml);
                    break;
            }
        }

        public string DecryptDocument(string data)
        {
            return CryptoUtils.DecryptString(data, GetPrivateKey());
        }

        public BaseDocument DecryptDocument(NetDocument netdoc)
        {
            // Only Doc27 is read as compressed; Doc7 and Doc25 are both decrypted with the own
            // private key, so a Doc7 document can be read back only by its sender, and a Doc25 one
            // only by the recipient whose published key was used.
            string xml = netdoc.Format == DataContracts.NetDocumentFormat.Doc27
                ? ZipperUnzipper.DecompressString(netdoc.Data)
                : DecryptDocument(netdoc.Data);
            return SerializeUtils.ObjectFromXml<BaseDocument>(xml);
        }
    }
}
