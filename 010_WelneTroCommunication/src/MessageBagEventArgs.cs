/*
 * Wraps one message bag as EventArgs data, so handlers receive it with its concrete head and bag
 * types; it is set only by the constructor.
 */
using System;

namespace WelneTro.Communication
{
    public class MessageBagEventArgs<TMessageBagHead, TMessageBag> : EventArgs
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
    {
        public TMessageBag MessageBag { get; private set; }

        public MessageBagEventArgs(TMessageBag messageBag)
        {
            this.MessageBag = messageBag;
        }
    }
}
