using Xunit;

namespace Tests.Message
{
    /// <summary>
    /// The message tests share the SerializerManager and ServerCommunicationManager singletons and
    /// run background socket threads; they run as one collection, not alongside other test classes
    /// (under Mono, loading the serializer assembly while other classes load theirs crashed the host).
    /// </summary>
    [CollectionDefinition("Message", DisableParallelization = true)]
    public class MessageCollection
    {
    }
}
