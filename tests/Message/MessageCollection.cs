using Xunit;

namespace Tests.Message
{
    /// <summary>
    /// The message tests share the SerializerManager and ServerCommunicationManager singletons and
    /// their LostConnected/Logined events, so they run one after another.
    /// </summary>
    [CollectionDefinition("Message")]
    public class MessageCollection
    {
    }
}
