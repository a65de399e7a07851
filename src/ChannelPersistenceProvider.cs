using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Nordetra.ServiceModel
{
    /// <summary>
    /// Keeps a channel's state in a file, so that it outlives the process.
    /// </summary>
    public class ChannelPersistenceProvider
    {
        private readonly string _path;

        public ChannelPersistenceProvider(string path)
        {
            _path = path;
        }

        public void PersistState(object state)
        {
            using (var stream = File.Create(_path))
            {
                new BinaryFormatter().Serialize(stream, state);
            }
        }

        /// <summary>
        /// The state last persisted, or null while there is none.
        /// </summary>
        public object RetrieveState()
        {
            if (!File.Exists(_path))
            {
                return null;
            }
            using (var stream = File.OpenRead(_path))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
