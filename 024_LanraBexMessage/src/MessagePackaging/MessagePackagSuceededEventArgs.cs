/*
 * Carries the result of a successful packaging step: a message head of caller-chosen type plus
 * body and check-code bytes, stored by the constructor and read-only to callers.
 */
using System;

namespace LanraBex.Message.MessagePackaging
{
    public class MessagePackagSuceededEventArgs<TMessageHead> : EventArgs
    {
        public TMessageHead MessageHead { get; private set; }
        public byte[] BodyByteArray { get; private set; }
        public byte[] CheckCodeArray { get; private set; }
        public MessagePackagSuceededEventArgs(TMessageHead messageHead, byte[] bodyByteArray, byte[] checkCodeArray)
        {
            MessageHead = messageHead;
            BodyByteArray = bodyByteArray;
            CheckCodeArray = checkCodeArray;
        }
    }
}
