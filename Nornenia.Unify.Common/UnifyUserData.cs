using System;
using System.IO;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// The Unify settings kept as user data of the Nornenia user module under the key
    /// typeof(UnifyUserData).FullName: the server settings (public data) and a user's client settings
    /// (UnifyWcf Set/GetServerSettings, ServerContext; the web API's
    /// PampamWebServiceCallbacks). Stored as DataContract XML bytes.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class UnifyUserData
    {
        public UnifyUserData()
        {
            ServerSettings = new ServerSettings();
            ClientSettings = new ClientSettings();
        }

        [DataMember] public ServerSettings ServerSettings { get; set; }
        [DataMember] public ClientSettings ClientSettings { get; set; }

        /// <summary>The stored form (DataContract XML, UTF-8).</summary>
        public byte[] ToByteArray()
        {
            var serializer = new DataContractSerializer(typeof(UnifyUserData));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, this);
                return stream.ToArray();
            }
        }

        /// <summary>Reads what <see cref="ToByteArray"/> wrote; null for null or empty data.</summary>
        public static UnifyUserData CreateFromByteArray(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }

            var serializer = new DataContractSerializer(typeof(UnifyUserData));
            using (var stream = new MemoryStream(data))
            {
                var result = (UnifyUserData)serializer.ReadObject(stream);
                if (result.ServerSettings == null)
                {
                    result.ServerSettings = new ServerSettings();
                }
                if (result.ClientSettings == null)
                {
                    result.ClientSettings = new ClientSettings();
                }
                return result;
            }
        }

        public override string ToString()
        {
            return $"ServerSettings.Language: {ServerSettings?.Language}, ClientSettings.Language: {ClientSettings?.Language}";
        }
    }
}
